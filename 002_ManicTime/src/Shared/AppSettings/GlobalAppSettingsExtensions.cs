using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.Settings;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.Screenshots.Settings;
using Oblatix.ManicTime.Shared.UserSettings.Dto.Common;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>Typed views of the settings keys.</summary>
public static class GlobalAppSettingsExtensions
{
    public const string DataDirKey = "paths.dataDir";
    public const string ServerKey = "server";
    public const string AllowEditSettingsKey = "general.allowEditSettings";
    public const string DayStartShiftKey = "general.dayStartShift";
    public const string ShowTrayIconKey = "privacyAndNotifications.showTrayIcon";
    public const string ComingFromAwayNotificationKey = "privacyAndNotifications.comingFromAwayNotification";
    // The local date ("yyyy-MM-dd") on which away notifications are suspended.
    public const string AwayNotificationSuspendedForDateKey = "privacyAndNotifications.awayNotificationSuspendedForDate";
    public const string AutomaticVersionCheckEnabledKey = "automaticVersionCheck.enabled";
    public const string ScreenshotsEnabledKey = "screenshots.enabled";
    public const string ScreenshotsSettingsKey = "tracking.screenshots.settings";
    public const string AwayWhenInactiveForKey = "tracking.awayWhenInactiveFor";
    public const string PreventIdleIfDisplayOffPreventedKey = "tracking.preventIdleIfDisplayOffPrevented";
    public const string ExportKey = "export";

    /// <summary>The web client's defaults; the data folder is "ManicTime" in the user's application data folder.</summary>
    public static void SetWebClient(this GlobalAppSettings appSettings) =>
        appSettings.Defaults = appSettings.Defaults
            .Update(DataDirKey, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ManicTime"))
            .Update(AllowEditSettingsKey, true)
            .Update(DayStartShiftKey, TimeSpan.Zero)
            .Update(ShowTrayIconKey, true)
            .Update(ComingFromAwayNotificationKey, true)
            .Update(AutomaticVersionCheckEnabledKey, true)
            .Update(ScreenshotsEnabledKey, false)
            .Update(AwayWhenInactiveForKey, 5)
            .Update(PreventIdleIfDisplayOffPreventedKey, true)
            .Update(ScreenshotsSettingsKey, new TrackerScreenshotSettings(ScreenCaptureMode.ActiveWindow, ScreenshotFormat.Jpeg,
                70, 1.0, TimeSpan.FromMinutes(5), false, true, [], []));

    /// <summary>
    /// Null when unset; GlobalAppSettings needs this key before it can find the user file.
    /// </summary>
    public static string DataDir(this IGlobalAppSettingsSnapshot s) => s.Get<string>(DataDirKey);

    /// <summary>
    /// Unset keys read as default: null objects, false bools, a zero TimeSpan.
    /// </summary>
    public static SettingsServer GetServer(this IGlobalAppSettingsSnapshot s) => s.Get<SettingsServer>(ServerKey);

    public static bool GetGeneralAllowEditSettings(this IGlobalAppSettingsSnapshot s) => s.Get<bool>(AllowEditSettingsKey);

    public static TimeSpan GetDayStartShift(this IGlobalAppSettingsSnapshot s) => s.Get<TimeSpan>(DayStartShiftKey);

    public static bool GetPrivacyAndNotificationsShowTrayIcon(this IGlobalAppSettingsSnapshot s) => s.Get<bool>(ShowTrayIconKey);

    public static bool GetPrivacyAndNotificationsComingFromAwayNotification(this IGlobalAppSettingsSnapshot s) => s.Get<bool>(ComingFromAwayNotificationKey);

    public static bool CanUpdatePrivacyAndNotificationsComingFromAwayNotification(this IGlobalAppSettingsSnapshot s) => s.CanUpdate(ComingFromAwayNotificationKey);

    /// <summary>
    /// Only an exact date match suspends, so on the next day notifications resume without clearing
    /// the key. An unset key never matches.
    /// </summary>
    public static bool ShouldSuspendAwayNotificationForDate(this IGlobalAppSettingsSnapshot s, DateOnly date) =>
        s.Get<DateOnly?>(AwayNotificationSuspendedForDateKey) == date;

    public static bool CanUpdateAutomaticVersionCheckEnabled(this IGlobalAppSettingsSnapshot s) => s.CanUpdate(AutomaticVersionCheckEnabledKey);

    public static TrackerScreenshotSettings GetTrackingScreenshotsSettings(this IGlobalAppSettingsSnapshot s) => s.Get<TrackerScreenshotSettings>(ScreenshotsSettingsKey);

    public static bool CanUpdateAwayWhenInactiveFor(this IGlobalAppSettingsSnapshot s) => s.CanUpdate(AwayWhenInactiveForKey);

    public static bool PreventIdleIfDisplayOffPrevented(this IGlobalAppSettingsSnapshot s) => s.Get<bool>(PreventIdleIfDisplayOffPreventedKey);

    public static bool CanUpdatePreventIdleIfDisplayOffPrevented(this IGlobalAppSettingsSnapshot s) => s.CanUpdate(PreventIdleIfDisplayOffPreventedKey);

    /// <summary>The "export" section (empty when absent).</summary>
    public static DynamicSettings GetExportSettings(this IGlobalAppSettingsSnapshot s) =>
        s.Settings.GetToken(ExportKey) is JObject export ? new DynamicSettings(export) : new DynamicSettings();

    /// <summary>
    /// Setters do not check CanUpdate. A value written under a locked key is stored in the user
    /// file but ignored by the merge.
    /// </summary>
    public static void SetServer(this IGlobalAppSettingsUpdater u, SettingsServer server) => u.Update(ServerKey, server);

    public static void SetTrackingScreenshotsSettings(this IGlobalAppSettingsUpdater u, TrackerScreenshotSettings settings) => u.Update(ScreenshotsSettingsKey, settings);

    public static void SetPrivacyAndNotificationsComingFromAwayNotification(this IGlobalAppSettingsUpdater u, bool value) => u.Update(ComingFromAwayNotificationKey, value);

    public static void SetPreventIdleIfDisplayOffPrevented(this IGlobalAppSettingsUpdater u, bool value) => u.Update(PreventIdleIfDisplayOffPreventedKey, value);

    /// <summary>
    /// Stored as a plain number of minutes; the web client's default is 5.
    /// </summary>
    public static void SetAwayWhenInactiveFor(this IGlobalAppSettingsUpdater u, int minutes) => u.Update(AwayWhenInactiveForKey, minutes);
}
