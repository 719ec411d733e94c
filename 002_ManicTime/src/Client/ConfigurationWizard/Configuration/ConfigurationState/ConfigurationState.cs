namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

public partial class ConfigurationState
{
}
