using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

namespace ManicTime.Client.Licensing.LicenseWindowPublishing;

/// <summary>Asks for the wizard, in this mode, for this license status.</summary>
public class ShowLicenseWindowEvent(ConfigurationMode requireConfiguration, ConfigurationOpenReason openReason, LicenseStatus licenseStatus)
{
    public ConfigurationMode RequireConfiguration { get; } = requireConfiguration;
    public ConfigurationOpenReason OpenReason { get; } = openReason;
    public LicenseStatus LicenseStatus { get; } = licenseStatus;
}
