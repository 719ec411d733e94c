/*
 * Converts a LicenseError into a message to show the user. InvalidLicense and
 * ExpiredInitialProductUpgrades each get fixed text, and any other value throws
 * ArgumentOutOfRangeException.
 */
using System;
using ManicTime.Client.Licensing;

namespace ManicTime.Mac.ConfigurationWizard.LocalLicenseView;

public static class LocalLicenseViewHelper
{
    public static string GetLicenseErrorText(this LicenseError licenseError)
    {
        return licenseError switch
        {
            LicenseError.InvalidLicense => "Invalid license key or name.",
            LicenseError.ExpiredInitialProductUpgrades => "Your license for free professional version upgrades has expired. Please renew your license.",
            _ => throw new ArgumentOutOfRangeException(nameof(licenseError), licenseError, null)
        };
    }
}
