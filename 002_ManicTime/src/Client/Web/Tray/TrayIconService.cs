using Oblatix.ManicTime.Shared.AppSettings;
using ManicTime.Client.Settings;

namespace ManicTime.Client.Web.Tray;

public class TrayIconService(GlobalAppSettings appSettings)
{
    public static bool ShouldShowTrayIcon(IGlobalAppSettingsSnapshot snapshot) => snapshot.GetPrivacyAndNotificationsShowTrayIcon();

    public bool ShouldShowTrayIcon() => ShouldShowTrayIcon(appSettings.GetSnapshot());

    public IObservable<bool> Observe() => throw new NotImplementedException("issue 3");
}
