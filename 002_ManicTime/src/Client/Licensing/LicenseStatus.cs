namespace ManicTime.Client.Licensing;

public enum LicenseStatus
{
    Valid,
    NoLicense,
    TrialExpired,
    LicenseRequired,
    OfflineLicenseEnabled,
}

public static class LicenseStatusExtensions
{
    /// <summary>
    /// OfflineLicenseEnabled counts as valid, just like Valid.
    /// </summary>
    public static bool IsValid(this LicenseStatus licenseStatus) =>
        licenseStatus is LicenseStatus.Valid or LicenseStatus.OfflineLicenseEnabled;
}
