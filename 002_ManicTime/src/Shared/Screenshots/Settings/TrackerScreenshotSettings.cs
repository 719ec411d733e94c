using ManicTime.Client.Settings;
using Oblatix.ManicTime.Shared.UserSettings.Dto.Common;

namespace Oblatix.ManicTime.Shared.Screenshots.Settings;

/// <summary>
/// How screenshots are taken, kept under "tracking.screenshots.settings". Quality is a JPEG
/// quality 1-100, ResolutionScale a factor of the screen size, TooltipDisplay whether a screenshot
/// shows in tooltips; the process lists name the applications to capture or skip.
/// </summary>
public record TrackerScreenshotSettings(
    ScreenCaptureMode CaptureMode,
    ScreenshotFormat Format,
    int Quality,
    double ResolutionScale,
    TimeSpan Interval,
    bool DoNotObserveApplicationChange,
    bool TooltipDisplay,
    string[] ProcessWhitelist,
    string[] ProcessBlacklist);
