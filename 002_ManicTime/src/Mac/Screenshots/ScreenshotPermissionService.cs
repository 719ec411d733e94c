/*
 * Asks macOS for screen-recording permission, but only when screenshots are enabled and the tray
 * icon is shown.
 */
using Oblatix.ManicTime.Shared.AppSettings;
using ManicTime.Client.Settings;
using Plugins.Mac;

namespace ManicTime.Mac.Screenshots;

public class ScreenshotPermissionService(GlobalAppSettings appSettings)
{
    public void RequestScreenCaptureAccess()
    {
        var settings = appSettings.GetSnapshot();
        var screenshotsEnabled = settings.Get<bool>("screenshots.enabled");
        var showTrayIcon = settings.GetPrivacyAndNotificationsShowTrayIcon();

        // if any, that is not enabled -> do not show permission
        if (!screenshotsEnabled || !showTrayIcon)
        {
            return;
        }
        
        // If access has already been granted, the request is skipped, so no prompt appears.
        if (FoundationFunctions.CGPreflightScreenCaptureAccess())
        {
            return;
        }
        FoundationFunctions.CGRequestScreenCaptureAccess();
    }
}
