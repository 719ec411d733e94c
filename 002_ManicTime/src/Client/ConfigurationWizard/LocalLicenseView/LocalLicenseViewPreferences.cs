using ManicTime.Client.Licensing;

namespace ManicTime.Client.ConfigurationWizard.LocalLicenseView;

public class LocalLicenseViewPreferences
{
    public enum LocalLicenseMessage
    {
        LicenseKeyPresent,
        LicenseKeyPresentOnServer,
        NoLicenseConfigured,
        LicenseIsInvalid,
        TrialExpiresInDays,
        UpgradeExpired,
    }

    public bool Skip { get; init; }
    /// <summary>The stored license; null when there is none.</summary>
    public License License { get; init; }
    public LocalLicenseMessage? Message { get; init; }
    public bool CanChangeLicense { get; init; }
    public bool IsLicenseValid { get; init; }
    /// <summary>The license to confirm when the step is skipped.</summary>
    public CreateLicense PredeterminedLicense { get; init; }
}
