namespace Oblatix.ManicTime.Shared.Screenshots.Storage.Store;

public class ScreenshotStore
{
    public string GetRootDirectory() => throw new NotImplementedException("issue 5");
}
