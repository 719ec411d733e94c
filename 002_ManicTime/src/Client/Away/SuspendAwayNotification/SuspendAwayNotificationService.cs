using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Away.SuspendAwayNotification;

/// <summary>Away notifications are suspended for the date stored in the settings; resuming removes it.</summary>
public class SuspendAwayNotificationService(GlobalAppSettings appSettings)
{
    public async Task ResumeAwayNotificationAsync(CancellationToken cancellationToken)
    {
        using var updater = await appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
        updater.Delete(GlobalAppSettingsExtensions.AwayNotificationSuspendedForDateKey);
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }
}
