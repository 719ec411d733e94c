namespace ManicTime.Client.Settings;

public static partial class ScreenCaptureMode
{
}
