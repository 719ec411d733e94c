namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

/// <summary>
/// Registered as a single instance in LicenseModule.
/// </summary>
public class ConfigurationWizardController
{
}
