using System.Net;

namespace ManicTime.Client.Licensing.Cloud.CloudAuthentication;

public static class OIDCAuthenticationHtmlResponseBuilder
{
    /// <summary>
    /// Title and message are HTML-encoded, so any text can be passed without breaking the page.
    /// </summary>
    public static string BuildDefaultHtmlTemplate(string title, string message) =>
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title></head>"
        + $"<body style=\"font-family:sans-serif;text-align:center;margin-top:3em\"><h2>{WebUtility.HtmlEncode(title)}</h2><p>{WebUtility.HtmlEncode(message)}</p></body></html>";
}
