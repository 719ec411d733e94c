using Xunit;

namespace ManicTime.Tests;

/// <summary>The wizard's cloud path in the whole app, against stubs/Servers (sign-in stand-in, cloud licence server that refuses).</summary>
public sealed class CloudTests
{
    [Fact]
    public void RetrySignsInAgainAndASignInReachesTheRefusedLicence()
    {
        var port = ServersStandIn.FreePort();
        var url = $"http://127.0.0.1:{port}";
        using var app = new AppProcess(new { cloud = new { authority = url, licenseServer = url + "/licenses/cloud" } }).Start();

        // No sign-in server yet: the sign-in fails, Retry signs in again, that fails too and Cancel goes back to the first step.
        app.DumpUntil("btnCloudOption");
        Assert.Equal("ok", app.Send("alert 1"));
        Assert.Equal("ok", app.Send("click btnCloudOption"));
        Assert.Contains("\"Connection failed\" [Cancel, Retry] -> Retry", app.WaitFor("Connection failed"));
        app.WaitFor("\"Connection failed\" [Cancel, Retry] -> Cancel");
        Assert.Contains(app.DumpUntil("btnCloudOption"), l => l.Contains("btnCloudOption"));

        var servers = ServersStandIn.Start(port);
        try
        {
            Assert.Equal("ok", app.Send("click btnCloudOption"));
            var dump = app.DumpUntil("Licence refused.");
            Assert.Contains(dump, l => l.Contains("Your cloud subscription was not confirmed: Licence refused."));
            Assert.Contains(app.DumpUntil("btnCloudOption"), l => l.Contains("btnCloudOption"));
            Assert.False(File.Exists(Path.Combine(app.DataDir, "License.json")));
            Assert.Equal(0, app.Stop());
        }
        finally
        {
            servers.Kill();
            servers.WaitForExit();
        }
    }
}
