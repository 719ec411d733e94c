namespace ManicTime.Client.Tracker.ConfigurationWizard.Configuration;

public partial class ConfigurationService
{
}
