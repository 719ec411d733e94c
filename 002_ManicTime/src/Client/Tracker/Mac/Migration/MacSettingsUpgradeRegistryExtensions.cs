/*
 * Adds the settings-upgrade startup services in order, with the server migrator first and then the
 * Mac legacy-name renames, and returns the registry so calls can be chained.
 */
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Synchronization;

namespace ManicTime.Client.Tracker.Mac.Migration;

public static class MacSettingsUpgradeRegistryExtensions
{
    public static IStartupServiceRegistry AddSettingsUpgradeServices(
        this IStartupServiceRegistry startupServiceRegistry)
    {
        return startupServiceRegistry
            .Add<SettingsServerMigratorStartupService>()
            .AddMacSettingsUpgradeServices();
    }

    private static IStartupServiceRegistry AddMacSettingsUpgradeServices(this IStartupServiceRegistry registry)
    {
        return registry.Add<LegacySettingNamesUpgradeService>();
    }
}
