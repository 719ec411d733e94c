namespace ManicTime.Client.ServerClientSettings;

public class ServerUnauthorizedAuthenticationTypesCache
{
    public void UpdateAuthenticationTypes(IEnumerable<string> authenticationTypes) => throw new NotImplementedException("issue 6");
}
