namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

public partial interface IConfigurationView
{
}
