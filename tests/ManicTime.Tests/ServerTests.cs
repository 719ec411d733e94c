using System.Diagnostics;
using System.Net;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.DataExport;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.ServerStatus;
using ManicTime.Client.Settings;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Tracker.Synchronization;
using ManicTime.Client.Web.Localization;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Reporting;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using Xunit;

namespace ManicTime.Tests;

/// <summary>The server client core against stubs/Servers, started here on a free loopback port.</summary>
public sealed class ServerTests : IDisposable
{
    private readonly Process _server;
    private readonly string _url;
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own temp directory, free
    /// port and server process.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("mt-server-").FullName;
    private readonly ServerConnection _connection = new(new HandlerFactory());

    public ServerTests()
    {
        var port = ServersStandIn.FreePort();
        _url = $"http://127.0.0.1:{port}";
        // The 17 here is the away time that ServerClientSettingsShowInPreferences expects to find
        // in Preferences.
        File.WriteAllText(Path.Combine(_dir, "clientSettings.json"), "{\"tracking\":{\"awayWhenInactiveFor\":17}}");
        // The user and password given to the server must match the "u"/"p" used throughout; any
        // other password is to be refused.
        _server = ServersStandIn.Start(port, "--user", "u", "--password", "p", "--client-settings", Path.Combine(_dir, "clientSettings.json"));
    }

    public void Dispose()
    {
        // Waits for the process to exit before removing the directory that holds the client
        // settings file it was given.
        _server.Kill();
        _server.WaitForExit();
        Directory.Delete(_dir, true);
    }

    private class HandlerFactory : Oblatix.ManicTime.Shared.Http.HttpRequestSending.IHttpMessageHandlerFactory
    {
        /// <summary>
        /// Returns a plain handler for every host; the credentials and host passed in are not
        /// applied to it here.
        /// </summary>
        public HttpMessageHandler Create(ICredentials credentials, string hostUrl) => new HttpClientHandler();
    }

    [Fact]
    public async Task TestConnectionChecksCredentials()
    {
        var test = new TestServerConnection(_connection);
        var minVersion = ServerFeatures.GetMinServerVersionForFeature(ServerFeatures.ServerTagTimeline);

        var server = await test.TestAsync(_url, "u", "p", minVersion, CancellationToken.None);
        Assert.Equal(_url, server.Url);
        // Only the password differs from the call above, so the failure can come only from the
        // credentials check.
        await Assert.ThrowsAsync<ManicTimeAuthenticationException>(() => test.TestAsync(_url, "u", "wrong", minVersion, CancellationToken.None));
    }

    private class Timelines : ITimelineService, IActivityReportDatabase
    {
        /// <summary>
        /// One second in the past, so the one-second activity ends at about now rather than in the
        /// future. Static, so it is fixed once for the class.
        /// </summary>
        public static readonly DateTimeOffset Start = DateTimeOffset.Now.AddSeconds(-1);

        public Task<IReadOnlyList<Timeline>> GetTimelinesAsync(CancellationToken cancellationToken) =>
            Task.FromResult<IReadOnlyList<Timeline>>([new Timeline { PublishKey = "apps", Schema = ChangeLogSchemas.Application }]);

        public Task<IReadOnlyDictionary<string, IReadOnlyList<ActivityReportActivity>>> GetActivitiesAsync(
            IReadOnlyCollection<string> publishKeys, DateTime fromTime, DateTime toTime, CancellationToken cancellationToken) =>
            Task.FromResult<IReadOnlyDictionary<string, IReadOnlyList<ActivityReportActivity>>>(new Dictionary<string, IReadOnlyList<ActivityReportActivity>>
            {
                ["apps"] = [new ActivityReportActivity { ActivityId = 1, Name = "Safari", StartTime = Start, EndTime = Start.AddSeconds(1) }]
            });

        public IEntityReportDatabase EntityReportDatabase => null;
    }

    [Fact]
    public async Task SyncPublishesActivitiesTheServerLists()
    {
        var appSettings = new GlobalAppSettings();
        // Points the data directory at the per-test temp directory, which Dispose deletes.
        appSettings.Defaults = appSettings.Defaults.Update(GlobalAppSettingsExtensions.DataDirKey, _dir);
        var server = new SettingsServer("s1", _url, new NetworkCredential("u", "p"),
            [new SettingsServerTimeline(ChangeLogSchemas.Application.Type.Name, TimelineHome.Device)], false);
        // The updater is disposed after committing, before synchronization reads the settings.
        using (var updater = await appSettings.GetUpdaterAsync())
        {
            updater.SetServer(server);
            await updater.CommitAsync();
        }
        var status = new ServerStatusCache();
        var timelines = new Timelines();

        await new ServerCompleteSynchronizationService(appSettings, _connection, status, timelines, timelines).SynchronizeServerAsync("s1", CancellationToken.None);

        // Exactly one device must be registered after a single synchronization.
        var device = Assert.Single(await _connection.GetDevicesAsync(_url, server.Credentials, CancellationToken.None));
        // The server's device must carry the device id the synchronization stored in settings.
        Assert.Equal(appSettings.GetSnapshot().Get<ServerDevice>(ServerDevice.SettingsKey).Id, device.EnvironmentId);
        Assert.Equal("Sent just now", status.GetServerStatusViewItem(HardcodedWebClientTranslation.Instance).DataSync.SentAgoText);
    }

    /// <summary>The app with this server in its deployment file, after a trial is started in the wizard.</summary>
    private async Task<AppProcess> StartWithServerAndTrialAsync()
    {
        // "$type" with an assembly-qualified name lets Newtonsoft deserialize this object as a
        // NetworkCredential.
        var credentials = new JObject { ["$type"] = "System.Net.NetworkCredential, System.Net.Primitives", ["userName"] = "u", ["password"] = "p" };
        var app = new AppProcess(new { server = new { id = "s1", url = _url, credentials, timelines = new[] { new { schemaName = "ManicTime/Applications", home = "Device" } } } }).Start();
        // Each command is retried until it answers "ok", so the order of wizard steps is kept even
        // while screens are still appearing.
        foreach (var command in new[] { "click btnLocalOption", "click rbTrial", "click btnPositive", "click btnPositive" })
            await Until(async () => app.Send(command) == "ok");
        return app;
    }

    /// <summary>Job 10 as a user does it: a server in the deployment file, a trial started in the wizard, then Send now in the popup.</summary>
    [Fact]
    public async Task SendNowPublishesTodaysActivities()
    {
        using var app = await StartWithServerAndTrialAsync();

        using var client = _connection.CreateClient(_url, new NetworkCredential("u", "p"));
        // The whole sequence is retried every 300 ms, so Send now may be clicked more than once
        // before the device shows up.
        await Until(async () => app.Send("status") == "ok" && app.Send("click Send now") == "ok"
            && (await client.GetStringAsync("api/devices")).Contains("\"name\":\"dotnet\""));
        await Until(async () => app.Send("status") == "ok" && app.Dump().Contains("  label lblSentAt \"Sent just now\""));
    }

    /// <summary>Job 15: the server's client settings fetched at start are settings: its away time shows in Preferences.</summary>
    [Fact]
    public async Task ServerClientSettingsShowInPreferences()
    {
        using var app = await StartWithServerAndTrialAsync();
        await Until(async () => app.Send("status") == "ok" && app.Send("click btnPreferences") == "ok");
        await Until(async () => app.Dump().Contains("  textfield txtAwayAfterXMinutesOfInactivity \"17\""));
    }

    /// <summary>Job 15: the server answers 401 at start (the stored password is no longer right): the wizard opens (on the server address step).</summary>
    [Fact]
    public async Task UnauthorizedAtStartOpensTheWizard()
    {
        using var app = await StartWithServerAndTrialAsync();
        // Waits for the license file so the trial is stored before the app is stopped; 0 is the
        // expected exit code.
        await Until(async () => File.Exists(Path.Combine(app.DataDir, "License.json")));
        Assert.Equal(0, app.Stop());

        var userFile = Path.Combine(app.DataDir, "UserSettings.json");
        var user = JObject.Parse(File.ReadAllText(userFile));
        // The server was started with password "p", so the stored credentials are now refused at
        // the next start.
        user["server"]!["credentials"]!["password"] = "changed";
        File.WriteAllText(userFile, user.ToString());
        app.Start();
        await Until(async () => app.Dump().Any(l => l.Contains("tbServerUrl")));
    }

    private static async Task Until(Func<Task<bool>> done)
    {
        // The condition is always tried at least once; the timeout is thrown only after an attempt
        // that failed past the 20 second deadline.
        for (var end = DateTime.UtcNow.AddSeconds(20); !await done(); await Task.Delay(300))
            if (DateTime.UtcNow > end) throw new TimeoutException();
    }
}
