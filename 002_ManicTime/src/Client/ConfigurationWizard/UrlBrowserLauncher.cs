namespace ManicTime.Client.ConfigurationWizard;

/// <summary>Hands the URL to the platform's opener (the app gives NSWorkspace's).</summary>
public class UrlBrowserLauncher(Action<string> openUrl) : IBrowserLauncher
{
    public void Launch(string url) => openUrl(url);
}
