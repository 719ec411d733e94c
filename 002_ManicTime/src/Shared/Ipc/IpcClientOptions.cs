namespace Oblatix.ManicTime.Shared.Ipc;

public class IpcClientOptions
{
    private IpcClientOptions(string unixDomainSocketPath) => UnixDomainSocketPath = unixDomainSocketPath;

    public string UnixDomainSocketPath { get; }

    public static IpcClientOptions CreateUnixDomainSocket(string socketPath) => new(socketPath);
}
