namespace ManicTime.Client.ConfigurationWizard.FinishConfigurationView;

public partial interface IFinishConfigurationView
{
}
