using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using ManicTime.Client;
using ManicTime.Client.ErrorCodeHandling;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ErrorReports;
using Oblatix.ManicTime.Shared.SystemInformation;
using Xunit;

namespace ManicTime.Tests;

/// <summary>Issue 5: the popup and its small windows, the core as the windows join it.</summary>
public class PopupTests
{
    /// <summary>stubs/Servers on a free loopback port, with its error-report folder and versions file.</summary>
    private sealed class Servers : IDisposable
    {
        private readonly Process _process;
        public readonly string Url, Dir = Directory.CreateTempSubdirectory("mt-popup-").FullName;

        public Servers()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}";
            File.WriteAllText(Path.Combine(Dir, "versions.json"), $"{{\"Tracker\":{{\"version\":\"99.0\",\"downloadUrl\":\"{Url}/download\"}}}}");
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "ManicTime.slnx"))) root = Path.GetDirectoryName(root.TrimEnd('/'))!;
            var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')));
            _process = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(root, "stubs/Servers/bin", configuration!, "net10.0/Servers.dll"),
                "--port", port.ToString(), "--reports", Path.Combine(Dir, "reports"), "--versions", Path.Combine(Dir, "versions.json")]) { RedirectStandardOutput = true })!;
            _process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            Directory.Delete(Dir, true);
        }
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
