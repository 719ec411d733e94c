namespace ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;

public partial class ConfigurationSourceViewPreferences
{
}
