namespace ManicTime.Client.ConfigurationWizard.LocalLicenseView;

public partial class LocalLicenseViewPreferences
{
}
