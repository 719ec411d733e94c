using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.Licensing;

namespace ManicTime.Mac.ConfigurationWizard;

/// <summary>Shows the wizard's shell window (one at a time) in the mode asked for.</summary>
public class ConfigurationWizardWindowController
{
    /// <summary>Set when the user leaves the wizard by shutting the app down.</summary>
    public bool IsShuttingDown { get; private set; }

    public void ShowWindow(ConfigurationMode configurationMode, ConfigurationOpenReason openReason, LicenseStatus licenseStatus, NSObject sender = null)
        => throw new NotImplementedException("issue 3");
}
