namespace Oblatix.ManicTime.Shared.SystemInformation;

public static class SystemInfo
{
    public static DotnetCoreSystemInfo Current { get; set; }
}
