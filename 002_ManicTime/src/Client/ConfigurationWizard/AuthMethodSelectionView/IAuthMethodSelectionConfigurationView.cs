namespace ManicTime.Client.ConfigurationWizard.AuthMethodSelectionView;

public partial interface IAuthMethodSelectionConfigurationView
{
}
