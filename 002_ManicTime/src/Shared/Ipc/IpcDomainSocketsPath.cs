namespace Oblatix.ManicTime.Shared.Ipc;

public static partial class IpcDomainSocketsPath
{
}
