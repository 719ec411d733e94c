using System.Net.Http.Headers;
using ManicTime.Client.Licensing.Cloud.CloudAuthentication;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.AppSettings;
using IHttpMessageHandlerFactory = Oblatix.ManicTime.Shared.Http.HttpRequestSending.IHttpMessageHandlerFactory;

namespace ManicTime.Client.Licensing.Cloud.Settings;

/// <summary>The stored cloud license, and asking the cloud license server ("cloud.licenseServer") for one.</summary>
public class CloudLicenseService(GlobalAppSettings appSettings, ILicenseProvider licenseProvider, IHttpMessageHandlerFactory handlerFactory)
{
    public const string LicenseServerKey = "cloud.licenseServer";

    /// <summary>Null when there is none.</summary>
    public CloudLicense GetLicense() =>
        licenseProvider.Get() is { LicenseType: LicenseType.SubscriptionCloud, LicenseData: { } data } ? CloudLicenseWebTokenReader.Read(data) : null;

    /// <summary>The license server's token for the signed-in user; a refusal throws with the server's reason.</summary>
    public async Task<string> RequestLicenseAsync(string accessToken, CancellationToken cancellationToken)
    {
        // Read on each request. A missing setting throws before any network call.
        var url = appSettings.GetSnapshot().Get(LicenseServerKey) ?? throw new InvalidOperationException($"No cloud license server is set ({LicenseServerKey}).");
        // The handler comes from the app's factory for this URL. The client disposes it along with
        // itself when the request ends.
        using var client = new HttpClient(handlerFactory.Create(null, url));
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // The body is read before the status check, because a refusal carries its reason in the
        // JSON "error" field.
        var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
            return body;
        string reason;
        // If "error" is missing or the body is not JSON, the message falls back to the HTTP reason
        // phrase.
        try { reason = (string)JObject.Parse(body)["error"]; }
        catch (Newtonsoft.Json.JsonException) { reason = null; }
        throw new CloudLicenseException($"Your cloud subscription was not confirmed: {reason ?? response.ReasonPhrase}");
    }
}

public class CloudLicenseException(string message) : Exception(message);
