using System.Text;

namespace Oblatix.ManicTime.Shared.Ipc;

public static class IpcDomainSocketsPath
{
    /// <summary>A unix socket path may hold at most this many bytes.</summary>
    private const int MaxPathBytes = 107;

    /// <summary>The tracker's socket in the temp folder (per user), or in /tmp when that path would be too long.</summary>
    public static string GetDefault()
    {
        var fileName = $"ManicTimeTracker-{Environment.UserName}.sock";
        var path = Path.Combine(Path.GetTempPath(), fileName);
        return Encoding.UTF8.GetByteCount(path) <= MaxPathBytes ? path : Path.Combine("/tmp", fileName);
    }
}
