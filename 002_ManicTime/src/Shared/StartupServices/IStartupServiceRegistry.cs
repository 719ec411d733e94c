namespace Oblatix.ManicTime.Shared.StartupServices;

public partial interface IStartupServiceRegistry
{
}
