using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.ServerClientSettings;

/// <summary>
/// Fetches the server's client settings at start when a server is configured; when the deployment file says
/// "forceServerClientSettings", the start ends without them.
/// </summary>
public class InitializeServerClientSettingsStartupService(GlobalAppSettings appSettings, IServerClientSettingsInitializer initializer) : IStartupService
{
    public const string ForcedKey = "forceServerClientSettings";

    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        var snapshot = appSettings.GetSnapshot();
        var forced = snapshot.Get<bool>(ForcedKey);
        if (snapshot.GetServer() == null && !forced)
            return StartupServiceStartResult.Success;
        return await initializer.InitializeServerClientSettingsAsync(forced, cancellationToken).ConfigureAwait(false)
            ? StartupServiceStartResult.Success
            : StartupServiceStartResult.Default;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
