namespace Oblatix.ManicTime.Shared.StartupServices;

public enum StartupServiceStartResult
{
    Default,
    Success
}
