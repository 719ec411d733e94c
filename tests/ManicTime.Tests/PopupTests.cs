using System.Diagnostics;
using System.Net;
using ManicTime.Client;
using ManicTime.Client.ErrorCodeHandling;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ErrorReports;
using Oblatix.ManicTime.Shared.SystemInformation;
using Xunit;

namespace ManicTime.Tests;

/// <summary>Issue 5: the popup and its small windows, mostly through the whole app (AppProcess).</summary>
public class PopupTests
{
    /// <summary>Opens the popup once the status item is there; returns the dump.</summary>
    private static IReadOnlyList<string> OpenPopup(AppProcess app)
    {
        app.WaitFor("Listening on unix socket");
        for (var i = 0; ; i++)
        {
            if (app.Send("status") == "ok" && app.Dump() is var dump && dump.Any(l => l.Contains("MainMenuPopupController")))
                return dump;
            if (i == 50) throw new TimeoutException(string.Join("\n", app.Output));
            Thread.Sleep(200);
        }
    }

    /// <summary>Whether the opened popup shows the text; it is closed again when not.</summary>
    private static bool Shows(AppProcess app, string text)
    {
        var found = OpenPopup(app).Any(l => l.Contains(text));
        if (!found) app.Send("status");
        return found;
    }

    private static void Until(Func<bool> condition, AppProcess app)
    {
        for (var i = 0; !condition(); i++)
        {
            if (i == 300) throw new TimeoutException(string.Join("\n", app.Output));
            Thread.Sleep(100);
        }
    }

    /// <summary>stubs/Servers on a free loopback port, with its error-report folder and versions file.</summary>
    private sealed class Servers : IDisposable
    {
        private readonly Process _process;
        public readonly string Url, Dir = Directory.CreateTempSubdirectory("mt-popup-").FullName;

        public Servers()
        {
            var port = ServersStandIn.FreePort();
            Url = $"http://127.0.0.1:{port}";
            File.WriteAllText(Path.Combine(Dir, "versions.json"), $"{{\"Tracker\":{{\"version\":\"99.0\",\"downloadUrl\":\"{Url}/download\"}}}}");
            _process = ServersStandIn.Start(port, "--reports", Path.Combine(Dir, "reports"), "--versions", Path.Combine(Dir, "versions.json"));
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            Directory.Delete(Dir, true);
        }
    }

    [Fact]
    public void PopupHidesLicensedItemsWhileUnlicensed()
    {
        using var app = new AppProcess().Start();
        var dump = OpenPopup(app);
        Assert.Contains(dump, l => l.Contains("menuitem - \"Quit\""));
        Assert.Contains(dump, l => l.Contains("btnAssistiveNotEnabledWarning"));
        Assert.DoesNotContain(dump, l => l.Contains("menuAbout") || l.Contains("menuExport") || l.Contains("menuOpenDataFolder") || l.Contains("menuPreferences"));
        Assert.Equal("ok", app.Send("click Quit"));
        app.WaitForExit();
    }

    [Fact]
    public void OffTheRecordAndBack()
    {
        using var app = new AppProcess().Start();
        OpenPopup(app);
        app.Send("menu 0");
        Assert.Equal("ok", app.Send("click btnPopUpOffTheRecord"));
        Until(() => Shows(app, "menuItemOffTheRecordState \"Go on the record\""), app);
        Assert.Equal("ok", app.Send("click btnPopUpOffTheRecord"));
        Until(() => Shows(app, "menuItemOffTheRecordState \"Go off the record\" on"), app);
    }

    /// <summary>Preferences load and save on close: an away value out of 1–120 is refused, launch at login goes to the plist.</summary>
    [Fact]
    public void PreferencesRoundTrip()
    {
        using var app = new AppProcess().Start();
        Until(() => app.Dump().Any(l => l.Contains("btnLocalOption")), app);
        foreach (var c in new[] { "click btnLocalOption", "click rbTrial", "click btnPositive", "click btnPositive" })
            Assert.Equal("ok", app.Send(c));
        Until(() => Shows(app, "btnPreferences"), app);
        Assert.Equal("ok", app.Send("click Preferences"));
        Assert.Equal("ok", app.Send("set txtAwayAfterXMinutesOfInactivity 200"));
        Assert.Equal("ok", app.Send("click ctrlStartOnStartup"));
        Assert.Equal("ok", app.Send("close Preferences"));
        OpenPopup(app);
        Assert.Equal("ok", app.Send("click Preferences"));
        var dump = app.Dump();
        Assert.Contains(dump, l => l.Contains("txtAwayAfterXMinutesOfInactivity \"5\""));
        Assert.Contains(dump, l => l.EndsWith("ctrlStartOnStartup \"Start at login\""));
        Assert.Matches(@"<key>RunAtLoad</key>\s*<false/>", File.ReadAllText(Path.Combine(app.Folder, "home/Library/LaunchAgents/com.data.mac.start.plist")));
        Assert.Equal("ok", app.Send("set txtAwayAfterXMinutesOfInactivity 30"));
        Assert.Equal("ok", app.Send("close Preferences"));
        Assert.Contains("\"awayWhenInactiveFor\": 30", File.ReadAllText(Path.Combine(app.DataDir, "UserSettings.json")));
    }

    [Fact]
    public void LaunchAgentWrittenAtStart()
    {
        using var app = new AppProcess().Start();
        var plist = Path.Combine(app.Folder, "home/Library/LaunchAgents/com.data.mac.start.plist");
        Until(() => File.Exists(plist), app);
        Assert.Matches(@"<key>RunAtLoad</key>\s*<true/>", File.ReadAllText(plist));
    }

    [Fact]
    public void AccessibilityDismissalIsStored()
    {
        using var app = new AppProcess().Start();
        Until(() => app.Dump().Any(l => l.Contains("AssistiveViewController")), app);
        Assert.Equal("ok", app.Send("click cbDontShowAgain"));
        Assert.Equal("ok", app.Send("click Skip"));
        var userSettings = Path.Combine(app.DataDir, "UserSettings.json");
        Until(() => File.Exists(userSettings) && File.ReadAllText(userSettings).Contains("\"dontShowAccessibilityView\": true"), app);
        app.Stop();
        app.Start();
        Assert.DoesNotContain(OpenPopup(app), l => l.Contains("AssistiveViewController") || l.Contains("btnAssistiveNotEnabledWarning"));
    }

    [Fact]
    public void NewerVersionArmsTheLink()
    {
        using var servers = new Servers();
        using var app = new AppProcess(new { automaticVersionCheck = new { enabled = true, url = servers.Url + "/versions", applicationName = "Tracker" } }).Start();
        Until(() =>
        {
            OpenPopup(app);
            Thread.Sleep(200);
            app.Send("click btnVersionInfo");
            return app.Output.Any(l => l.Contains($"open {servers.Url}/download"));
        }, app);
    }

    /// <summary>ErrorService's choice: an error code with help (ErrorCodes.json) gets the nice window, any other the send-error window.</summary>
    [Fact]
    public void KnownErrorCodeHasHelp()
    {
        var settings = new GlobalAppSettings();
        settings.Defaults = settings.Defaults.Update("paths.dataDir", Path.GetTempPath()).Update(ErrorCodeResourceCache.HelpUrlKey, "http://127.0.0.1:1/help/");
        var cache = new ErrorCodeResourceCache(settings);
        var systemInfo = new DotnetCoreSystemInfo(DateTimeOffset.Now, [], "u", "m", "");
        ErrorCodeResource Help(string code)
        {
            var exception = new Exception("outer", new Exception("inner") { Data = { [ExceptionInfo.ErrorCodeKey] = code } });
            var info = ExceptionInfo.Create(new AggregateException(exception))!;
            return cache.GetHelp(ErrorCodeFilter.CreateFromErrorCodeAndClientInfo(info.ErrorCodeInfo!, systemInfo, null), "en");
        }

        Assert.Equal("http://127.0.0.1:1/help/server-version", Help("ServerVersionNotSupported")!.HelpUrl);
        Assert.Null(Help("NoSuchCode"));
        Assert.Null(ExceptionInfo.Create(new Exception())!.ErrorCodeInfo);
    }

    /// <summary>The send-error window's Send: the report reaches the receiver; without an address it fails (the window says so).</summary>
    [Fact]
    public async Task ErrorReportReachesReceiver()
    {
        using var servers = new Servers();
        var settings = new GlobalAppSettings();
        settings.Defaults = settings.Defaults.Update("paths.dataDir", servers.Dir).Update(ErrorReportService.UrlKey, servers.Url + "/errorReports");
        var info = ExceptionInfo.Create(new InvalidOperationException("boom"))!;

        await new ErrorReportService(settings).SaveAsync(info, "M1.0", "a@b.c", "clicked", "", CancellationToken.None);
        Assert.Contains("boom", File.ReadAllText(Directory.GetFiles(Path.Combine(servers.Dir, "reports")).Single()));
        await Assert.ThrowsAsync<InvalidOperationException>(() => new ErrorReportService().SaveAsync(info, "M1.0", "", "", "", CancellationToken.None));
    }
}
