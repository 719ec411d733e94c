namespace ManicTime.Client.Licensing.Cloud.CloudAuthentication;

public static class OIDCAuthenticationHtmlResponseBuilder
{
    public static string BuildDefaultHtmlTemplate(string title, string message) => throw new NotImplementedException("issue 7");
}
