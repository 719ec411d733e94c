namespace ManicTime.Client.Settings;

public enum ScreenCaptureMode
{
    ActiveWindow,
    FullScreen
}
