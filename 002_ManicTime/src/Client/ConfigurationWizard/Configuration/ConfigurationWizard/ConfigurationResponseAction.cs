namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

public enum ConfigurationResponseAction
{
    EditServer,
}
