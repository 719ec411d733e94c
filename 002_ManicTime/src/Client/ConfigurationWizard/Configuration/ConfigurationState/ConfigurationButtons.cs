namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

/// <summary>
/// The button set a view shows; every server path step uses Basic.
/// </summary>
public enum ConfigurationButtons
{
    Basic,
    BasicDefaultFocus,
    AutonomousModeLicenseType,
    StartupExit,
    StartupOkExit,
    StartupNextExit,
    StartupExitDefaultFocus,
}
