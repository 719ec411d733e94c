namespace ManicTime.Client.ServerClientSettings;

/// <summary>The schemes the server offered in its last 401, for the wizard's sign-in step.</summary>
public class ServerUnauthorizedAuthenticationTypesCache
{
    public IReadOnlyList<string> AuthenticationTypes { get; private set; } = [];

    public void UpdateAuthenticationTypes(IEnumerable<string> authenticationTypes) => AuthenticationTypes = authenticationTypes.ToList();
}
