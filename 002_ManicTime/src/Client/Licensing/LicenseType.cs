namespace ManicTime.Client.Licensing;

public enum LicenseType
{
    Trial,
    /// <summary>
    /// GetLicense in CloudLicenseService reads only SubscriptionCloud licenses.
    /// </summary>
    SubscriptionCloud,
    SubscriptionFixed,
    Professional,
    Community,
}
