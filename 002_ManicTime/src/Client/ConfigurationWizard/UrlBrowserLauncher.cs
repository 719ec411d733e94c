namespace ManicTime.Client.ConfigurationWizard;

public partial class UrlBrowserLauncher
{
}
