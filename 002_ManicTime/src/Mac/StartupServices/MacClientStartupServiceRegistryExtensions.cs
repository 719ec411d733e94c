/*
 * Builds the Mac client's startup service list by chaining registrations onto the registry. The
 * tag timeline check is added inside the web client storage group, after the settings upgrade
 * services. The remaining Mac services follow the web client services in the order listed.
 */
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Tracker.Mac;
using ManicTime.Client.Tracker.Mac.Migration;
using ManicTime.Client.Web;
using Oblatix.ManicTime.Shared.TimeZones;

namespace ManicTime.Mac.StartupServices;

public static class MacClientStartupServiceRegistryExtensions
{
    public static IStartupServiceRegistry AddMacClientServices(
        this IStartupServiceRegistry startupServiceRegistry)
    {
        return startupServiceRegistry
            .AddWebClientStorageServices(a => a
                .AddSettingsUpgradeServices()
                .Add<EnsureTagTimelineRegistrationStartupService>())
            .AddWebClientServices()
            .Add<AutoStartupService>()
            .Add<CheckLicenseService>()
            .Add<CheckScreenshotPermissionsStartupService>()
            .Add<CheckAssistiveAccessService>()
            .Add<SystemTimeZoneStartupService>()
            .Add<TrackerStoppingNotificationStartupService>();
    }
}
