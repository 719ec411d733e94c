namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

public static partial class ViewConfigurationResult
{
}
