using Duende.IdentityModel.OidcClient;
using ManicTime.Client.Licensing.Cloud.CloudAuthentication;
using Oblatix.ManicTime.Shared.AppSettings;
using IHttpMessageHandlerFactory = Oblatix.ManicTime.Shared.Http.HttpRequestSending.IHttpMessageHandlerFactory;

namespace ManicTime.Client.Licensing.Cloud;

/// <summary>Signs in to the cloud: OpenID Connect (code flow with PKCE) against the "cloud.authority" address.</summary>
public class CloudClient(GlobalAppSettings appSettings, IHttpMessageHandlerFactory handlerFactory)
{
    public const string AuthorityKey = "cloud.authority";
    /// <summary>
    /// The server web sign-in in ConfigurationService uses the same client id.
    /// </summary>
    private const string ClientId = "ManicTime.Tracker.Mac";

    public Task<LoginResult> LoginAsync(OIDCAuthenticationBrowser browser, string redirectUri, CancellationToken cancellationToken)
    {
        // The authority is read on each sign-in, so a changed setting applies to the next one. A
        // missing setting throws before any request.
        var authority = appSettings.GetSnapshot().Get(AuthorityKey) ?? throw new InvalidOperationException($"No cloud address is set ({AuthorityKey}).");
        // offline_access asks for a refresh token; the server web sign-in does not ask for it.
        return new OidcClient(new OidcClientOptions
        {
            Authority = authority,
            ClientId = ClientId,
            RedirectUri = redirectUri,
            Scope = "openid profile email offline_access",
            Browser = browser,
            BackchannelHandler = handlerFactory.Create(null, authority),
        }).LoginAsync(new LoginRequest(), cancellationToken);
    }
}
