namespace ManicTime.Client.ServerClientSettings;

public class ServerClientSettingsService
{
    public Task UpdateClientSettings(CancellationToken cancellationToken = default) => throw new NotImplementedException("issue 6");
}
