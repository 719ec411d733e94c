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

    /// <summary>A sync server that answers only its version and the unsigned device list (a Basic sign-in is needed) and keeps
    /// every other request waiting; returns its address. It stops with the listener.</summary>
    public static string Silent(out TcpListener listener)
    {
        var server = listener = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var client = await server.AcceptTcpClientAsync();
                _ = Task.Run(async () =>
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    while (await reader.ReadLineAsync() is { } request)
                    {
                        var headers = new List<string>();
                        while (await reader.ReadLineAsync() is { Length: > 0 } header) headers.Add(header);
                        if (request.StartsWith("GET /api/version "))
                            await stream.WriteAsync("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 22\r\n\r\n{\"version\":\"2025.1.0\"}"u8.ToArray());
                        else if (request.StartsWith("GET /api/devices ") && !headers.Any(h => h.StartsWith("Authorization:", StringComparison.OrdinalIgnoreCase)))
                            await stream.WriteAsync("HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Basic\r\nContent-Length: 0\r\n\r\n"u8.ToArray());
                        else
                            await Task.Delay(Timeout.Infinite);
                    }
                });
            }
        });
        return $"http://127.0.0.1:{((IPEndPoint)server.LocalEndpoint).Port}";
    }
}
