namespace ManicTime.Client.Licensing.Cloud.CloudAuthentication;

/// <summary>Shows the sign-in page through openUrl and waits for the sign-in's answer.</summary>
public class OIDCAuthenticationBrowser
{
    public OIDCAuthenticationBrowser(
        Action<string> openUrl,
        CancellationToken cancellationToken,
        string loginHint,
        string culture,
        bool embedded,
        object theme,
        string responseHtml)
        => throw new NotImplementedException("issue 7");
}
