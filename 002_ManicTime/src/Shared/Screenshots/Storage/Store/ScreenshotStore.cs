namespace Oblatix.ManicTime.Shared.Screenshots.Storage.Store;

public partial class ScreenshotStore
{
}
