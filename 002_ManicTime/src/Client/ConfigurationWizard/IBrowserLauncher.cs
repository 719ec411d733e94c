namespace ManicTime.Client.ConfigurationWizard;

/// <summary>Opens a URL for the user (a web sign-in).</summary>
public interface IBrowserLauncher
{
    void Launch(string url);
}
