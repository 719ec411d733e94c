using Oblatix.ManicTime.Shared.StartupServices;

namespace Oblatix.ManicTime.Shared.TimeZones;

public class SystemTimeZoneStartupService : IStartupService
{
    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken) =>
        throw new NotImplementedException("issue 3");

    public Task StopAsync(CancellationToken cancellationToken) => throw new NotImplementedException("issue 3");
}
