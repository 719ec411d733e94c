using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.ServerClientSettings;

public class InitializeServerClientSettingsStartupService : IStartupService
{
    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken) => throw new NotImplementedException("issue 6");

    public Task StopAsync(CancellationToken cancellationToken) => throw new NotImplementedException("issue 6");
}
