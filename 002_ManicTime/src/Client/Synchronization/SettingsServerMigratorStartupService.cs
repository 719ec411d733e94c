using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Synchronization;

/// <summary>Brings a server kept by an older version up to the current shape: an id and a timeline list.</summary>
public class SettingsServerMigratorStartupService(GlobalAppSettings appSettings) : IStartupService
{
    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        var server = appSettings.GetSnapshot().GetServer();
        // Nothing to do without a server, or when both id and timelines are set. The updater is
        // not taken then.
        if (server == null || (!string.IsNullOrEmpty(server.Id) && server.Timelines != null))
            return StartupServiceStartResult.Success;

        using var updater = await appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
        // An existing id is kept. Only the missing parts are filled, the timelines with an empty
        // list.
        updater.SetServer(server with { Id = string.IsNullOrEmpty(server.Id) ? Guid.NewGuid().ToString() : server.Id, Timelines = server.Timelines ?? [] });
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        return StartupServiceStartResult.Success;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
