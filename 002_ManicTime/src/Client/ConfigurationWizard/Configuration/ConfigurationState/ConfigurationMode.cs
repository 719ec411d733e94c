namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

public enum ConfigurationMode
{
    Initial,
    ServerConfiguration,
    ClosableUpdate,
}
