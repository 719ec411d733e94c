namespace Oblatix.ManicTime.Shared.Screenshots.Settings;

public partial class TrackerScreenshotSettings
{
}
