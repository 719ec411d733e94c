namespace ManicTime.Client.ConfigurationWizard.Configuration;

public partial class LicenseChanged
{
}
