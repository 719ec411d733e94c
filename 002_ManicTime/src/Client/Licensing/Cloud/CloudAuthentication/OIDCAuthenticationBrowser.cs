namespace ManicTime.Client.Licensing.Cloud.CloudAuthentication;

public partial class OIDCAuthenticationBrowser
{
}
