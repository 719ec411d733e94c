using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ManicTime.Tests;

/// <summary>The wizard's server path through the whole app, against stubs/Servers (user "u", password "p") on a free loopback port.</summary>
public sealed class WizardServerTests : IDisposable
{
    private readonly Process _server;
    private readonly string _url;
    private readonly AppProcess _app = new();

    public WizardServerTests()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        _url = $"http://127.0.0.1:{port}";
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "ManicTime.slnx"))) root = Path.GetDirectoryName(root.TrimEnd('/'))!;
        var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')))!;
        _server = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(root, "stubs/Servers/bin", configuration, "net10.0/Servers.dll"),
            "--port", port.ToString(), "--user", "u", "--password", "p"]) { RedirectStandardOutput = true })!;
        _server.StandardOutput.ReadLine();
    }

    public void Dispose()
    {
        _app.Dispose();
        _server.Kill();
        _server.WaitForExit();
    }

    // The wizard's steps run in the background: dumps until a visible line has the text.
    private IReadOnlyList<string> DumpUntil(string text)
    {
        for (var i = 0; ; i++)
        {
            var dump = _app.Dump();
            if (dump.Any(l => l.Contains(text)) || i == 100)
                return dump;
            Thread.Sleep(100);
        }
    }

    private void Click(string name)
    {
        DumpUntil(name);
        Assert.Equal("ok", _app.Send("click " + name));
    }

    // From the start: Server, the stand-in's address, then the credentials step with the user typed in.
    private void ToCredentials(string password)
    {
        _app.Start();
        Click("btnServerOption");
        DumpUntil("tbServerUrl");
        Assert.Equal("ok", _app.Send("set tbServerUrl " + _url));
        Click("btnPositive");
        DumpUntil("tbServerUsername");
        Assert.Equal("ok", _app.Send("set tbServerUsername u"));
        Assert.Equal("ok", _app.Send("set tbServerPassword " + password));
        Assert.Equal("ok", _app.Send("click btnPositive"));
    }

    [Fact]
    public void WrongCredentialsStayOnTheStep()
    {
        ToCredentials("wrong");
        var dump = DumpUntil("Incorrect credentials");
        Assert.Contains("  label labelConnectionStatus \"Incorrect credentials\"", dump);
        Assert.Contains(dump, l => l.Contains("tbServerUsername"));
        Assert.Equal(0, _app.Stop());
        var settings = Path.Combine(_app.DataDir, "UserSettings.json");
        Assert.DoesNotContain("\"server\"", File.Exists(settings) ? File.ReadAllText(settings) : "");
    }

    [Fact]
    public void ServerPathEndsWithTheServerInSettings()
    {
        ToCredentials("p");
        Click("rbPublishAsNewDevice");
        Assert.Equal("ok", _app.Send("click btnPositive"));
        DumpUntil("Computer usage");
        Assert.Equal("ok", _app.Send("click btnPositive"));
        Click("rbTrial");
        Assert.Equal("ok", _app.Send("click btnPositive"));
        DumpUntil("successfully completed");
        Assert.Equal("ok", _app.Send("click btnPositive"));
        Assert.Equal(0, _app.Stop());

        var server = JObject.Parse(File.ReadAllText(Path.Combine(_app.DataDir, "UserSettings.json")))["server"]!;
        Assert.Equal(_url, (string)server["url"]);
        Assert.Equal("u", (string)server["credentials"]!["userName"]);
        Assert.Equal(["ManicTime/Applications", "ManicTime/Documents", "ManicTime/ComputerUsage", "ManicTime/Tags"], server["timelines"]!.Select(t => (string)t["schemaName"]!));
    }
}
