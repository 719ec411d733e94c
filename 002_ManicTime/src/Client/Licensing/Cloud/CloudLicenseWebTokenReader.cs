using System.Buffers.Text;
using ManicTime.Client.Licensing.Cloud.CloudAuthentication;
using Newtonsoft.Json.Linq;

namespace ManicTime.Client.Licensing.Cloud;

/// <summary>Reads the cloud license server's token (a JWT): the claims of its payload.</summary>
public static class CloudLicenseWebTokenReader
{
    public static CloudLicense Read(string licenseData)
    {
        var payload = JObject.Parse(System.Text.Encoding.UTF8.GetString(Base64Url.DecodeFromChars(licenseData.Split('.')[1])));
        return new CloudLicense { Email = (string)payload["email"] };
    }
}
