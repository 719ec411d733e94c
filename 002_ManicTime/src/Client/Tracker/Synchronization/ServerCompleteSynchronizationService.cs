using System.Net;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.DataExport;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.ServerStatus;
using ManicTime.Client.Settings;
using ManicTime.Client.Synchronization;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.Reporting;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;
using Oblatix.ManicTime.Shared.TimeProviders;
using Oblatix.ManicTime.Shared.Timelines;

namespace ManicTime.Client.Tracker.Synchronization;

/// <summary>
/// Publishes the server's timelines: first those that live on this device (data sync), then those that live on the
/// server (tag sync). For each, the server says up to when it holds the timeline; the activities from then (or from the
/// start of today) are sent.
/// </summary>
public class ServerCompleteSynchronizationService(
    GlobalAppSettings appSettings,
    ServerConnection connection,
    ServerStatusCache statusCache,
    ITimelineService timelineService,
    IActivityReportDatabase activityReportDatabase) : IServerCompleteSynchronizationService
{
    private readonly SemaphoreSlim _running = new(1, 1);

    public async Task SynchronizeServerAsync(string serverId, CancellationToken cancellationToken)
    {
        await _running.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            statusCache.SetInProgress();
            Exception firstError = null;
            foreach (var home in new[] { TimelineHome.Device, TimelineHome.Server })
            {
                Exception error = null;
                try
                {
                    await PublishAsync(serverId, home, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    error = e is HttpStatusCodeException { StatusCode: HttpStatusCode.Unauthorized }
                        ? new UnauthorizedException("The server refused the stored credentials.", e)
                        : e;
                    firstError ??= error;
                }
                statusCache.SetDone(home == TimelineHome.Server, error);
            }
            if (firstError != null) throw firstError;
        }
        finally
        {
            _running.Release();
        }
    }

    private async Task PublishAsync(string serverId, TimelineHome home, CancellationToken cancellationToken)
    {
        var server = appSettings.GetSnapshot().GetServer();
        if (server == null || server.Id != serverId)
            throw new InvalidOperationException($"Server {serverId} is not configured.");
        var device = await GetDeviceAsync(cancellationToken).ConfigureAwait(false);
        var timelines = await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
        using var client = connection.CreateClient(server.Url, server.Credentials);
        foreach (var serverTimeline in server.Timelines.Where(t => t.Home == home))
            if (timelines.FirstOrDefault(t => t.Schema.Type.Name == serverTimeline.SchemaName) is { } timeline)
                await PublishTimelineAsync(client, device, timeline, cancellationToken).ConfigureAwait(false);
    }

    private async Task PublishTimelineAsync(HttpClient client, ServerDevice device, Timeline timeline, CancellationToken cancellationToken)
    {
        var path = $"api/devices/{Uri.EscapeDataString(device.Id)}/sync?schema={Uri.EscapeDataString(timeline.Schema.Type.Name)}";
        var held = await ServerConnection.SendAsync<JObject>(client, HttpMethod.Get, path, null, cancellationToken).ConfigureAwait(false);
        var lastEnd = held["lastEnd"] is { Type: not JTokenType.Null } end ? end.ToObject<DateTimeOffset>() : (DateTimeOffset?)null;

        var clock = SettingsTimeProvider.Current;
        var activities = (await activityReportDatabase.GetActivitiesAsync([timeline.PublishKey],
                    lastEnd?.ToClockLocalTime().DateTime ?? clock.GetLocalDateTimeToday(), clock.GetLocalNow().DateTime, cancellationToken)
                .ConfigureAwait(false))
            .GetValueOrDefault(timeline.PublishKey)?
            .Where(a => lastEnd == null || a.EndTime > lastEnd).ToList() ?? [];

        var groups = new Dictionary<int, string>();
        var groupIds = activities.Where(a => a.GroupId != null).Select(a => a.GroupId!.Value).Distinct().ToArray();
        if (groupIds.Length > 0)
            await activityReportDatabase.EntityReportDatabase.GetGroupsAsync(GetGroupsQuery.ByGroupIds(timeline.PublishKey, groupIds), cancellationToken)
                .EachAsync(g => groups[g.GroupId] = g.Name, cancellationToken).ConfigureAwait(false);

        await ServerConnection.SendAsync<JObject>(client, HttpMethod.Post, path, new
        {
            deviceName = device.Name,
            activities = activities.Select(a => new { a.Name, a.StartTime, a.EndTime, Group = a.GroupId is { } id ? groups.GetValueOrDefault(id) : null })
        }, cancellationToken).ConfigureAwait(false);
    }

    private async Task<ServerDevice> GetDeviceAsync(CancellationToken cancellationToken)
    {
        if (appSettings.GetSnapshot().Get<ServerDevice>(ServerDevice.SettingsKey) is { } device)
            return device;
        device = new ServerDevice(Guid.NewGuid().ToString(), Environment.MachineName);
        using var updater = await appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
        updater.Update(ServerDevice.SettingsKey, device);
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        return device;
    }
}
