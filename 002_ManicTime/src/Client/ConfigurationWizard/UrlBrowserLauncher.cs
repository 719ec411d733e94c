namespace ManicTime.Client.ConfigurationWizard;

public class UrlBrowserLauncher : IBrowserLauncher
{
}
