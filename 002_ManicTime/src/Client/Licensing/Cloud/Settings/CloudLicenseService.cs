using ManicTime.Client.Licensing.Cloud.CloudAuthentication;

namespace ManicTime.Client.Licensing.Cloud.Settings;

/// <summary>The stored cloud license.</summary>
public class CloudLicenseService
{
    /// <summary>Null when there is none.</summary>
    public CloudLicense GetLicense() => throw new NotImplementedException("issue 7");
}
