using ManicTime.Client.Licensing;

namespace ManicTime.Client;

/// <summary>A license as stored and read back.</summary>
public class License
{
    /// <summary>The license in use now; null when there is none.</summary>
    public static License Current { get; internal set; }

    public LicenseType LicenseType { get; init; }
    public string Name { get; init; }
    public string LicenseKey { get; init; }
    public int TrialDaysLeft { get; init; }
    /// <summary>The license server's token (cloud subscription).</summary>
    public string LicenseData { get; init; }
    public DateTime? FreeUpgradeExpirationDate { get; init; }
}
