namespace ManicTime.Client.Licensing;

public enum LicenseError
{
    InvalidLicense,
    /// <summary>
    /// Reported to the user through FinishViewPreferences.LicenseError.
    /// </summary>
    ExpiredInitialProductUpgrades,
}
