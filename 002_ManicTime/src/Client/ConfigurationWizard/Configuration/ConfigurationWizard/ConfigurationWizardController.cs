namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

public partial class ConfigurationWizardController
{
}
