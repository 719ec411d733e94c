namespace ManicTime.Client.ConfigurationWizard.ServerCredentialsView;

public partial interface IServerCredentialsConfigurationView
{
}
