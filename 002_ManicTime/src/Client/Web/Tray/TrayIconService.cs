using System.Reactive.Linq;
using Oblatix.ManicTime.Shared.AppSettings;
using ManicTime.Client.Settings;

namespace ManicTime.Client.Web.Tray;

public class TrayIconService(GlobalAppSettings appSettings)
{
    public static bool ShouldShowTrayIcon(IGlobalAppSettingsSnapshot snapshot) => snapshot.GetPrivacyAndNotificationsShowTrayIcon();

    public bool ShouldShowTrayIcon() => ShouldShowTrayIcon(appSettings.GetSnapshot());

    /// <summary>The current value, then each change.</summary>
    public IObservable<bool> Observe() =>
        Observable.Defer(() => appSettings.Observe().Select(ShouldShowTrayIcon).StartWith(ShouldShowTrayIcon())).DistinctUntilChanged();
}
