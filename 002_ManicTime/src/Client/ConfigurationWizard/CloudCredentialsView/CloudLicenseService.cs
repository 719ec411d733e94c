namespace ManicTime.Client.ConfigurationWizard.CloudCredentialsView;

public partial class CloudLicenseService
{
}
