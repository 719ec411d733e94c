namespace ManicTime.Client.Tracker.Desktop;

public static partial class DesktopClientApplication
{
}
