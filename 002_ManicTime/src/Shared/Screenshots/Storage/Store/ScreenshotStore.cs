using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Screenshots.Storage.Store;

/// <summary>Screenshots are kept under "Screenshots" in the data folder.</summary>
public class ScreenshotStore(GlobalAppSettings appSettings)
{
    public string GetRootDirectory() => Path.Combine(appSettings.GetSnapshot().DataDir(), "Screenshots");
}
