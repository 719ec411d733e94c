using Duende.IdentityModel.OidcClient;
using ManicTime.Client.Licensing.Cloud.CloudAuthentication;

namespace ManicTime.Client.Licensing.Cloud;

/// <summary>Signs in to the cloud.</summary>
public class CloudClient
{
    public Task<LoginResult> LoginAsync(OIDCAuthenticationBrowser browser, string redirectUri, CancellationToken cancellationToken)
        => throw new NotImplementedException("issue 7");
}
