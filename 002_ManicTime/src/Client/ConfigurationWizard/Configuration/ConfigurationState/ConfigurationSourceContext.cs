namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

public static partial class ConfigurationSourceContext
{
}
