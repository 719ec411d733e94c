namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

public enum ConfigurationSource
{
    Local,
    Server,
    /// <summary>
    /// Cloud routes the credentials step to the cloud credentials view.
    /// </summary>
    Cloud,
}
