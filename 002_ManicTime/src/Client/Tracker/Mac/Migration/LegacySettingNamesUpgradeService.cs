using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Settings;

namespace ManicTime.Client.Tracker.Mac.Migration;

/// <summary>
/// Renames legacy app-settings names to their current names. Runs on every startup;
/// no version check because each migration leaves the source key cleared, so the next run's lookup misses
/// cleanly.
/// </summary>
public class LegacySettingNamesUpgradeService : IStartupService
{
    private readonly GlobalAppSettings _appSettings;

    public LegacySettingNamesUpgradeService(GlobalAppSettings appSettings)
    {
        _appSettings = appSettings;
    }

    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        await UpgradeAsync(cancellationToken).ConfigureAwait(false);
        return StartupServiceStartResult.Default;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(true);
    }

    private async Task UpgradeAsync(CancellationToken cancellationToken)
    {
        IGlobalAppSettingsSnapshot snapshot = _appSettings.GetSnapshot();

        bool? showAwayView = snapshot.Get<bool?>("tracking.showAwayView");

        // A null value means the legacy key is absent or already migrated, so later startups never
        // open an updater or write anything.
        if (showAwayView.HasValue)
        {
            using IGlobalAppSettingsUpdater updater =
                await _appSettings.GetUpdaterAsync(cancellationToken);

            // The old key is deleted in the same commit that sets the new setting, so the next run
            // finds nothing and cannot apply the value twice.
            updater.Delete("tracking.showAwayView");
            updater.SetPrivacyAndNotificationsComingFromAwayNotification(showAwayView.Value);
            await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
