namespace Oblatix.ManicTime.Shared.SystemInformation;

public partial class DotnetCoreSystemInfo
{
}
