namespace ManicTime.Client.ServerClientSettings;

public partial class InitializeServerClientSettingsStartupService
{
}
