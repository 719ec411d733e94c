using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Oblatix.ManicTime.Shared.TimeZones;

/// <summary>Local times follow the system's time zone as it is at start.</summary>
public class SystemTimeZoneStartupService : IStartupService
{
    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        TimeZoneInfo.ClearCachedData();
        ApplicationLog.WriteInfo($"System time zone: {TimeZoneInfo.Local.Id}");
        return Task.FromResult(StartupServiceStartResult.Success);
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
