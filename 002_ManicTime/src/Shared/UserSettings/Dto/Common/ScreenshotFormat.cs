namespace Oblatix.ManicTime.Shared.UserSettings.Dto.Common;

public enum ScreenshotFormat
{
    Jpeg,
    Png
}
