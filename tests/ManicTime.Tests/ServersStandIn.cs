using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace ManicTime.Tests;

/// <summary>stubs/Servers as the tests start it: the built program on a loopback port.</summary>
internal static class ServersStandIn
{
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Starts it with the port and the given arguments; returns once it says it listens.</summary>
    public static Process Start(int port, params string[] args)
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "ManicTime.slnx"))) root = Path.GetDirectoryName(root.TrimEnd('/'))!;
        var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')))!;
        var process = Process.Start(new ProcessStartInfo("dotnet",
            [Path.Combine(root, "stubs/Servers/bin", configuration, "net10.0/Servers.dll"), "--port", port.ToString(), ..args]) { RedirectStandardOutput = true })!;
        process.StandardOutput.ReadLine(); // "listening on …"
        return process;
    }
}
