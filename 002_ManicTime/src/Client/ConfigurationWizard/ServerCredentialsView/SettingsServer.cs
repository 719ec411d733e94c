using System.Net;
using ManicTime.Client.Synchronization;

namespace ManicTime.Client.ConfigurationWizard.ServerCredentialsView;

/// <summary>The server the client syncs with, as kept under the "server" setting.</summary>
public record SettingsServer(string Id, string Url, ICredentials Credentials, SettingsServerTimeline[] Timelines, bool PublishScreenshots)
{
    public SettingsServer SetTimelines(SettingsServerTimeline[] timelines) => this with { Timelines = timelines };

    public SettingsServer SetPublishScreenshots(bool publishScreenshots) => this with { PublishScreenshots = publishScreenshots };
}
