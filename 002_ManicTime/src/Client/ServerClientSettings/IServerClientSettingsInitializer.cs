namespace ManicTime.Client.ServerClientSettings;

public interface IServerClientSettingsInitializer
{
    Task<bool> InitializeServerClientSettingsAsync(bool serverSettingsForced, CancellationToken cancellationToken);
}
