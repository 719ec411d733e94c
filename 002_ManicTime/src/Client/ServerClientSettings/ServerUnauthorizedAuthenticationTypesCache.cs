namespace ManicTime.Client.ServerClientSettings;

public partial class ServerUnauthorizedAuthenticationTypesCache
{
}
