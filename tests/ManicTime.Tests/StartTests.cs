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
        ClickStatusItem(app);

        var socket = Path.Combine(app.Folder, $"ManicTimeTracker-{Environment.UserName}.sock");
        using var http = new HttpClient(new SocketsHttpHandler
        {
            ConnectCallback = async (_, ct) =>
            {
                var s = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                await s.ConnectAsync(new UnixDomainSocketEndPoint(socket), ct);
                return new NetworkStream(s, true);
            }
        });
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
        ClickStatusItem(app);
        Assert.Equal("ok", app.Send("click Quit"));
        Assert.Equal(0, app.WaitForExit());
        Assert.Equal(Services.Reverse(), Logged(app, "Stopping"));
    }

    static string[] Logged(AppProcess app, string verb) =>
        app.Output.Select(l => Regex.Match(l, $" INFO {verb} (\\w+)$")).Where(m => m.Success).Select(m => m.Groups[1].Value).ToArray();

    // Clicks the status item, which comes once the start-up services have started.
    static void ClickStatusItem(AppProcess app)
    {
        var answer = "";
        for (var i = 0; i < 100 && (answer = app.Send("status")) != "ok"; i++)
            Thread.Sleep(100);
        Assert.Equal("ok", answer);
    }
}
