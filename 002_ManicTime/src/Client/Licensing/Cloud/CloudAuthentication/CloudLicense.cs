namespace ManicTime.Client.Licensing.Cloud.CloudAuthentication;

public class CloudLicense
{
    /// <summary>
    /// Read from the license token by CloudLicenseWebTokenReader.
    /// </summary>
    public string Email { get; init; }
}
