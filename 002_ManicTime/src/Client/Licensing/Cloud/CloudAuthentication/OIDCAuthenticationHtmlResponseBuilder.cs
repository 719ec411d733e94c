namespace ManicTime.Client.Licensing.Cloud.CloudAuthentication;

public static partial class OIDCAuthenticationHtmlResponseBuilder
{
}
