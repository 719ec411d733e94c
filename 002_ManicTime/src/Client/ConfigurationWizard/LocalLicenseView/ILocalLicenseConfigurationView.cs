namespace ManicTime.Client.ConfigurationWizard.LocalLicenseView;

public partial interface ILocalLicenseConfigurationView
{
}
