namespace ManicTime.Client.ConfigurationWizard.ServerAddressView;

public partial interface IServerAddressConfigurationView
{
}
