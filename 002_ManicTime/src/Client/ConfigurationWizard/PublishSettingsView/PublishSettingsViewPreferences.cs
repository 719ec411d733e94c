namespace ManicTime.Client.ConfigurationWizard.PublishSettingsView;

public partial class PublishSettingsViewPreferences
{
}
