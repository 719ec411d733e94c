namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

public enum ConfigurationMode
{
    Initial,
    Normal,
    License,
    /// <summary>
    /// With a stored server and not opened manually, this skips straight to the publish settings.
    /// </summary>
    ServerConfiguration,
    ClosableUpdate,
}
