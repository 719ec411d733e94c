namespace ManicTime.Client.ServerClientSettings;

public partial interface IServerClientSettingsInitializer
{
}
