using ManicTime.Client.Licensing.Cloud.CloudAuthentication;

namespace ManicTime.Client.Licensing.Cloud;

/// <summary>Reads the cloud license server's token.</summary>
public static class CloudLicenseWebTokenReader
{
    public static CloudLicense Read(string licenseData) => throw new NotImplementedException("issue 7");
}
