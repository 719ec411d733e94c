using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace ManicTime.Tests;

/// <summary>Job 1, start: the whole app in its own process (AppProcess).</summary>
public class StartTests
{
    // AddMacClientServices' order.
    static readonly string[] Services =
    [
        "SettingsServerMigratorStartupService", "LegacySettingNamesUpgradeService", "EnsureTagTimelineRegistrationStartupService",
        "InitializeServerClientSettingsStartupService",
        "ActivityTracker", "AutoStartupService", "CheckLicenseService", "CheckScreenshotPermissionsStartupService",
        "CheckAssistiveAccessService", "SystemTimeZoneStartupService", "TrackerStoppingNotificationStartupService"
    ];

    [Fact]
    public void BrokenDeploymentFileShowsAlertAndEnds()
    {
        using var app = new AppProcess("{ \"paths\": ").Start();
        Assert.Contains("\"Failed to load deployment file!\"", app.WaitFor("alert"));
        app.WaitForExit();
    }

    [Fact]
    public void StartAnswersOnTheSocketStartsServicesInOrderAndASecondStartExits()
    {
        using var app = new AppProcess().Start();
        app.WaitFor("Listening on unix socket");
        app.WaitFor("Starting " + Services[^1]);
        Assert.Equal(Services, Logged(app, "Starting"));
        Assert.Equal("ok", app.ClickStatusItem());

        using var http = SocketClient(app);
        Assert.Contains("\"version\"", http.GetStringAsync("http://localhost/api/status").Result);

        using var second = app.Another().Start();
        second.WaitFor("ManicTime Tracker instance already exists.");
        Assert.Equal(0, second.WaitForExit());

        Assert.Equal(0, app.Stop());
    }

    [Fact]
    public void QuitStopsServicesInReverse()
    {
        using var app = new AppProcess().Start();
        app.WaitFor("Starting " + Services[^1]);
        Assert.Equal("ok", app.ClickStatusItem());
        Assert.Equal("ok", app.Send("click Quit"));
        Assert.Equal(0, app.WaitForExit());
        Assert.Equal(Services.Reverse(), Logged(app, "Stopping"));
    }

    /// <summary>Job 12: a run that ends in console output only shows it in the console window; Close ends the app.</summary>
    [Fact]
    public void ForcedServerClientSettingsWithoutServerEndInTheConsoleWindow()
    {
        using var app = new AppProcess(new { forceServerClientSettings = true }).Start();
        app.WaitFor("Listening on unix socket");
        Assert.Contains("  textview tvOutput \"Failed to initialize Client settings from server.\\n\"", app.DumpUntil("tvOutput"));
        Assert.Equal("ok", app.Send("click Close"));
        Assert.Equal(0, app.WaitForExit());
    }

    /// <summary>Issue 18: forced client settings from a server that does not answer within the wait end the same way.</summary>
    [Fact]
    public void ForcedServerClientSettingsFromAServerThatDoesNotAnswerEndInTheConsoleWindow()
    {
        var url = ServersStandIn.Silent(out var server);
        using var _ = server;
        using var app = new AppProcess($$"""{"forceServerClientSettings": true, "server": {"url": "{{url}}", "credentials": {"$type": "System.Net.NetworkCredential, System.Net.Primitives", "userName": "u", "password": "p" } } }""").Start();
        app.WaitFor("Starting InitializeServerClientSettingsStartupService");
        Assert.Contains("  textview tvOutput \"Failed to initialize Client settings from server.\\n\"", app.DumpUntil("tvOutput"));
    }

    /// <summary>Issue 18: a data folder that cannot be made fails the start before the app is built; it logs why and ends.</summary>
    [Fact]
    public void DataFolderThatCannotBeMadeEndsTheStart()
    {
        using var app = new AppProcess();
        File.WriteAllText(Path.Combine(app.Folder, "file"), "");
        File.WriteAllText(app.DeploymentFile, $$$"""{"paths": {"dataDir": "{{{app.Folder}}}/file/data"}}""");
        app.Start().WaitFor("DirectoryNotFoundException");
        Assert.Equal(0, app.WaitForExit());
    }

    /// <summary>Job 15: a legacy setting name is upgraded at start; an events client hears that the tracker stops.</summary>
    [Fact]
    public async Task LegacySettingIsUpgradedAndEventsClientHearsTheStop()
    {
        using var app = new AppProcess();
        var userFile = Path.Combine(app.DataDir, "UserSettings.json");
        Directory.CreateDirectory(app.DataDir);
        File.WriteAllText(userFile, "{\"tracking\":{\"showAwayView\":false}}");
        app.Start().WaitFor("Starting " + Services[^1]);
        var user = File.ReadAllText(userFile);
        Assert.DoesNotContain("showAwayView", user);
        Assert.Contains("\"comingFromAwayNotification\": false", user);

        // The events answer starts with the first event: the request is given a moment to reach the tracker before it stops.
        using var http = SocketClient(app);
        var stream = http.GetStreamAsync("http://localhost/api/events");
        await Task.Delay(TimeSpan.FromSeconds(2));
        var stopped = Task.Run(() => app.Stop());
        using var events = new StreamReader(await stream);
        string line;
        do line = await events.ReadLineAsync(); while (line != null && line != "event: TrackerStoppingEvent");
        Assert.Equal("event: TrackerStoppingEvent", line);
        Assert.Equal(0, await stopped);
    }

    static HttpClient SocketClient(AppProcess app) => new(new SocketsHttpHandler
    {
        ConnectCallback = async (_, ct) =>
        {
            var s = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            await s.ConnectAsync(new UnixDomainSocketEndPoint(Path.Combine(app.Folder, $"ManicTimeTracker-{Environment.UserName}.sock")), ct);
            return new NetworkStream(s, true);
        }
    });

    static string[] Logged(AppProcess app, string verb) =>
        app.Output.Select(l => Regex.Match(l, $" INFO {verb} (\\w+)$")).Where(m => m.Success).Select(m => m.Groups[1].Value).ToArray();
}
