using System.Diagnostics;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ManicTime.Tests;

/// <summary>The wizard's server path through the whole app, against stubs/Servers (user "u", password "p") on a free loopback port.</summary>
public sealed class WizardServerTests : IDisposable
{
    private Process _server;
    private TcpListener _silent;
    private string _url;
    private readonly AppProcess _app = new();

    private void StartServer(params string[] options)
    {
        var port = ServersStandIn.FreePort();
        _url = $"http://127.0.0.1:{port}";
        _server = ServersStandIn.Start(port, ["--user", "u", "--password", "p", ..options]);
    }

    public void Dispose()
    {
        _app.Dispose();
        _server?.Kill();
        _server?.WaitForExit();
        _silent?.Stop();
    }

    private void Click(string name)
    {
        _app.DumpUntil(name);
        Assert.Equal("ok", _app.Send("click " + name));
    }

    // From the start: Server and the stand-in's address.
    private void ToAddress(params string[] serverOptions)
    {
        if (_url == null) StartServer(serverOptions);
        _app.Start();
        Click("btnServerOption");
        _app.DumpUntil("tbServerUrl");
        Assert.Equal("ok", _app.Send("set tbServerUrl " + _url));
        Click("btnPositive");
    }

    // Then the credentials step with the user typed in.
    private void ToCredentials(string password)
    {
        ToAddress();
        _app.DumpUntil("tbServerUsername");
        Assert.Equal("ok", _app.Send("set tbServerUsername u"));
        Assert.Equal("ok", _app.Send("set tbServerPassword " + password));
        Assert.Equal("ok", _app.Send("click btnPositive"));
    }

    [Fact]
    public void WrongCredentialsStayOnTheStep()
    {
        ToCredentials("wrong");
        var dump = _app.DumpUntil("Incorrect credentials");
        Assert.Contains("  label labelConnectionStatus \"Incorrect credentials\"", dump);
        Assert.Contains(dump, l => l.Contains("tbServerUsername"));
        Assert.Equal(0, _app.Stop());
        var settings = Path.Combine(_app.DataDir, "UserSettings.json");
        Assert.DoesNotContain("\"server\"", File.Exists(settings) ? File.ReadAllText(settings) : "");
    }

    /// <summary>Issue 18: the step's own cancel stops the connection test that Next started; the wizard stays on the step.</summary>
    [Fact]
    public void CancelStopsTheConnectionTestThatNextStarted()
    {
        _url = ServersStandIn.Silent(out _silent);
        ToCredentials("p");
        _app.DumpUntil("Testing connection...");
        Assert.Equal("ok", _app.Send("click btnTestConnectionCancel"));
        _app.DumpUntil("\"Cancelled\"");
        var dump = _app.DumpUntil("\"Next\" disabled", present: false); // the shell enables Next once the step has given up
        Assert.Contains("  label labelConnectionStatus \"Cancelled\"", dump);
        Assert.Contains("  button btnPositive \"Next\"", dump);
        Assert.Contains(dump, l => l.Contains("tbServerUsername"));
    }

    // From the device step: a new device, the publish settings, a trial and finish; the start goes on; the settings as saved.
    private JObject ToFinish()
    {
        Click("rbPublishAsNewDevice");
        Assert.Equal("ok", _app.Send("click btnPositive"));
        _app.DumpUntil("Computer usage");
        Assert.Equal("ok", _app.Send("click btnPositive"));
        Click("rbTrial");
        Assert.Equal("ok", _app.Send("click btnPositive"));
        _app.DumpUntil("successfully completed");
        Assert.Equal("ok", _app.Send("click btnPositive"));
        _app.WaitFor("Starting TrackerStoppingNotificationStartupService");
        Assert.DoesNotContain(_app.DumpUntil("statusbutton"), l => l.Contains("tvOutput"));
        Assert.Equal(0, _app.Stop());
        return JObject.Parse(File.ReadAllText(Path.Combine(_app.DataDir, "UserSettings.json")));
    }

    [Fact]
    public void ServerPathEndsWithTheServerInSettings()
    {
        ToCredentials("p");
        var server = ToFinish()["server"]!;
        Assert.Equal(_url, (string)server["url"]);
        Assert.Equal("u", (string)server["credentials"]!["userName"]);
        Assert.Equal(["ManicTime/Applications", "ManicTime/Documents", "ManicTime/ComputerUsage", "ManicTime/Tags"], server["timelines"]!.Select(t => (string)t["schemaName"]!));
    }

    [Fact]
    public void WebSignInEndsWithTheServerInSettings()
    {
        ToAddress("--web-sign-in");
        var server = ToFinish()["server"]!;
        Assert.Equal(_url, (string)server["url"]);
        Assert.NotEmpty((string)server["credentials"]!["accessToken"]!);
    }

    /// <summary>Issue 14: forced client settings and a 401 at start; the right password in the wizard fetches them and the start goes on.</summary>
    [Fact]
    public void WizardAfterA401FetchesTheForcedClientSettings()
    {
        var clientSettings = Path.Combine(_app.Folder, "clientSettings.json");
        File.WriteAllText(clientSettings, "{\"tracking\":{\"awayWhenInactiveFor\":17}}");
        StartServer("--client-settings", clientSettings);
        var deployment = JObject.Parse(File.ReadAllText(_app.DeploymentFile));
        deployment["forceServerClientSettings"] = true;
        deployment["server"] = JObject.Parse($$"""{"url":"{{_url}}","credentials":{"$type":"System.Net.NetworkCredential, System.Net.Primitives","userName":"u","password":"wrong" } }""");
        File.WriteAllText(_app.DeploymentFile, deployment.ToString());
        _app.Start();
        _app.DumpUntil("tbServerUrl");
        Assert.Equal("ok", _app.Send("click btnPositive"));
        _app.DumpUntil("tbServerPassword");
        Assert.Equal("ok", _app.Send("set tbServerPassword p"));
        Assert.Equal("ok", _app.Send("click btnPositive"));
        Assert.Equal(17, (int)ToFinish()["serverClientSettings"]!["tracking"]!["awayWhenInactiveFor"]!);
    }
}
