namespace Oblatix.ManicTime.Shared.SystemInformation;

public static partial class SystemInfo
{
}
