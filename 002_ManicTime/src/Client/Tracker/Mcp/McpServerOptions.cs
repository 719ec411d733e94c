using Oblatix.ManicTime.Shared.Ipc;

namespace ManicTime.Client.Tracker.Mcp;

public class McpServerOptions(IpcClientOptions ipcClientOptions)
{
    public IpcClientOptions IpcClientOptions { get; } = ipcClientOptions;
}
