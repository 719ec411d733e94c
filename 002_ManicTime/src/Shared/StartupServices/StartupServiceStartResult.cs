namespace Oblatix.ManicTime.Shared.StartupServices;

public enum StartupServiceStartResult
{
    Default,
    Success,
    /// <summary>The start ends here in console output only: later services do not start and nothing is tracked.</summary>
    Stop
}
