namespace ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;

public partial interface IConfigurationSourceConfigurationView
{
}
