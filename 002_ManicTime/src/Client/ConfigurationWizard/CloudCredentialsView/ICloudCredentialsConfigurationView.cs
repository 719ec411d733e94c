namespace ManicTime.Client.ConfigurationWizard.CloudCredentialsView;

public partial interface ICloudCredentialsConfigurationView
{
}
