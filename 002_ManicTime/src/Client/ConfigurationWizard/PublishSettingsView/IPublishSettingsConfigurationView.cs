namespace ManicTime.Client.ConfigurationWizard.PublishSettingsView;

public partial interface IPublishSettingsConfigurationView
{
}
