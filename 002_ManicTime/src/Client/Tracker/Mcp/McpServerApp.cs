using System.ComponentModel;
using System.Net.Sockets;
using ModelContextProtocol;
using ModelContextProtocol.Server;
using Oblatix.ManicTime.Shared.Ipc;
using SdkOptions = ModelContextProtocol.Server.McpServerOptions;

namespace ManicTime.Client.Tracker.Mcp;

public static class McpServerApp
{
    /// <summary>The command-line argument that starts MCP mode instead of the tracker.</summary>
    public const string McpArgument = "--mcp";

    /// <summary>Serves MCP on stdio when the arguments ask for it (then true); otherwise false.</summary>
    public static async Task<bool> StartIfRequestedAsync(string[] args, McpServerOptions options)
    {
        if (!args.Contains(McpArgument))
            return false;
        using var tracker = new TrackerApiClient(options.IpcClientOptions);
        var serverOptions = new SdkOptions
        {
            ToolCollection =
            [
                McpServerTool.Create(tracker.GetTimelinesAsync, new() { Name = "get_timelines", Description = "The tracker's timelines (publish key and type, e.g. ManicTime/Applications)." }),
                McpServerTool.Create(tracker.GetActivitiesAsync, new() { Name = "get_activities", Description = "A timeline's activities between two times, with the groups, group lists and folders they reference." })
            ]
        };
        await using var server = McpServer.Create(new StdioServerTransport(serverOptions), serverOptions);
        await server.RunAsync().ConfigureAwait(false);
        return true;
    }

    /// <summary>Reads the running tracker's local web API through its unix socket.</summary>
    private sealed class TrackerApiClient(IpcClientOptions ipc) : IDisposable
    {
        private readonly HttpClient _http = new(new SocketsHttpHandler
        {
            ConnectCallback = async (_, ct) =>
            {
                var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                try
                {
                    await socket.ConnectAsync(new UnixDomainSocketEndPoint(ipc.UnixDomainSocketPath), ct).ConfigureAwait(false);
                    return new NetworkStream(socket, true);
                }
                catch
                {
                    socket.Dispose();
                    throw;
                }
            }
        }) { BaseAddress = new Uri("http://localhost") };

        public Task<string> GetTimelinesAsync(CancellationToken cancellationToken) => GetAsync("/api/timelines", cancellationToken);

        public Task<string> GetActivitiesAsync(
            [Description("The timeline's publish key, as get_timelines gives it")] string publishKey,
            [Description("Start of the range")] DateTimeOffset from,
            [Description("End of the range")] DateTimeOffset to,
            CancellationToken cancellationToken) =>
            GetAsync($"/api/timelines/{Uri.EscapeDataString(publishKey)}/activities?from={from.LocalDateTime:s}&to={to.LocalDateTime:s}", cancellationToken);

        private async Task<string> GetAsync(string path, CancellationToken cancellationToken)
        {
            HttpResponseMessage response;
            try
            {
                response = await _http.GetAsync(path, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.ConnectionError)
            {
                throw new McpException($"The tracker is not running: nothing answers on {ipc.UnixDomainSocketPath}. Start the tracker and try again.");
            }
            using (response)
            {
                var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                return response.IsSuccessStatusCode ? body : throw new McpException($"The tracker answered {(int)response.StatusCode}: {body}");
            }
        }

        public void Dispose() => _http.Dispose();
    }
}
