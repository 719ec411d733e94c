namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

public enum ConfigurationOpenReason
{
    None,
    Initial,
    Manual,
    /// <summary>
    /// With a stored server, the wizard asks only for the sign-in and credentials.
    /// </summary>
    CredentialsRequired,
    LicenseWindowClosed,
}
