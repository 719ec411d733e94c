namespace ManicTime.Client.ConfigurationWizard.ServerCredentialsView;

public partial class SettingsServer
{
}
