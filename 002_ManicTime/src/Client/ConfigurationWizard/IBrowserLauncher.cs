namespace ManicTime.Client.ConfigurationWizard;

public partial interface IBrowserLauncher
{
}
