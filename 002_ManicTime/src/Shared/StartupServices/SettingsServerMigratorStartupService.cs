namespace Oblatix.ManicTime.Shared.StartupServices;

public class SettingsServerMigratorStartupService : IStartupService
{
    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken) =>
        throw new NotImplementedException("issue 6");

    public Task StopAsync(CancellationToken cancellationToken) => throw new NotImplementedException("issue 6");
}
