namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

public enum ConfigurationOpenReason
{
    Initial,
    None,
    CredentialsRequired,
}
