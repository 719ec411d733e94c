using System.Net;
using System.Text;
using Duende.IdentityModel.OidcClient.Browser;

namespace ManicTime.Client.Licensing.Cloud.CloudAuthentication;

/// <summary>
/// Shows the sign-in page (told the login hint, culture, whether it is embedded and the theme) through openUrl and waits
/// for the sign-in's answer: the redirect to the loopback address the OIDC client gives as its end URL, which gets
/// responseHtml (else a default page) back. Cancelling is the user's cancel.
/// </summary>
public class OIDCAuthenticationBrowser(
    Action<string> openUrl,
    CancellationToken cancellationToken,
    string loginHint,
    string culture,
    bool embedded,
    object theme,
    string responseHtml) : IBrowser
{
    public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken browserCancellationToken = default)
    {
        using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, browserCancellationToken);
        using var listener = new HttpListener();
        listener.Prefixes.Add(options.EndUrl.TrimEnd('/') + "/");
        listener.Start();
        var url = options.StartUrl;
        if (loginHint != null) url += "&login_hint=" + Uri.EscapeDataString(loginHint);
        if (culture != null) url += "&ui_locales=" + Uri.EscapeDataString(culture);
        if (embedded) url += "&embedded=true";
        if (theme != null) url += "&theme=" + Uri.EscapeDataString(theme.ToString()!.ToLowerInvariant());
        openUrl(url);
        try
        {
            var context = await listener.GetContextAsync().WaitAsync(options.Timeout, cancellation.Token).ConfigureAwait(false);
            var html = Encoding.UTF8.GetBytes(responseHtml ?? OIDCAuthenticationHtmlResponseBuilder.BuildDefaultHtmlTemplate(
                "Login to ManicTime", "You are signed in. You can return to ManicTime."));
            context.Response.ContentType = "text/html; charset=utf-8";
            await context.Response.OutputStream.WriteAsync(html, cancellation.Token).ConfigureAwait(false);
            context.Response.Close();
            return new BrowserResult { ResultType = BrowserResultType.Success, Response = context.Request.Url!.ToString() };
        }
        catch (TimeoutException)
        {
            return new BrowserResult { ResultType = BrowserResultType.Timeout, Error = "Sign-in timed out." };
        }
        catch (OperationCanceledException)
        {
            return new BrowserResult { ResultType = BrowserResultType.UserCancel };
        }
    }
}
