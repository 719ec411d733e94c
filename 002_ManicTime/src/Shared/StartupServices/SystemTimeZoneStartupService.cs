namespace Oblatix.ManicTime.Shared.StartupServices;

public partial class SystemTimeZoneStartupService
{
}
