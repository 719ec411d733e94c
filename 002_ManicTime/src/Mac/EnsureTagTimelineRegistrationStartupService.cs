/*
 * Makes sure the configured server's timeline list includes the Tag schema. When the server has no
 * Tag entry, a four-entry list is written and committed through the settings updater. That list
 * places Tag on the server and computer usage, application and document on the device. Nothing
 * happens when no server is configured.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using ManicTime.Client.Settings;
using ManicTime.Client.Synchronization;

namespace ManicTime.Mac;

public class EnsureTagTimelineRegistrationStartupService: IStartupService
{
    private GlobalAppSettings _globalAppSettings;

    public EnsureTagTimelineRegistrationStartupService(GlobalAppSettings globalAppSettings)
    {
        _globalAppSettings = globalAppSettings;
    }

    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        var snapshot = _globalAppSettings.GetSnapshot();
        // No server in settings means there is nothing to register, and the method still reports
        // Success.
        if (snapshot.GetServer() != null)
        {
            var server = snapshot.GetServer();
            // Once a Tag entry exists, later starts write nothing, so repeated runs leave settings
            // unchanged.
            if (server.Timelines.Any(a => a.SchemaName == ChangeLogSchemas.Tag.Type.Name) == false)
            {
                server = server.SetTimelines(
                [
                    new SettingsServerTimeline(ChangeLogSchemas.Tag.Type.Name, TimelineHome.Server),
                    new SettingsServerTimeline(ChangeLogSchemas.ComputerUsage.Type.Name, TimelineHome.Device),
                    new SettingsServerTimeline(ChangeLogSchemas.Application.Type.Name, TimelineHome.Device),
                    new SettingsServerTimeline(ChangeLogSchemas.Document.Type.Name, TimelineHome.Device),
                ]);

                // The updater is disposed at the end of the enclosing block, after CommitAsync has
                // persisted the new server value.
                using var updater = await _globalAppSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
                updater.SetServer(server);
                await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        return StartupServiceStartResult.Success;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(true);
    }
}
