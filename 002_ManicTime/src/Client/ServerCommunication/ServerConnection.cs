using System.Net;
using System.Net.Http.Headers;
using System.Text;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Oblatix.ManicTime.Shared.Http;
using IHttpMessageHandlerFactory = Oblatix.ManicTime.Shared.Http.HttpRequestSending.IHttpMessageHandlerFactory;

namespace ManicTime.Client.ServerCommunication;

/// <summary>Requests to a sync server, each through the app's <see cref="IHttpMessageHandlerFactory"/>; user and password go as Basic, a web sign-in's token as Bearer.</summary>
public class ServerConnection(IHttpMessageHandlerFactory handlerFactory)
{
    /// <summary>
    /// Camel-case names both ways, so C# properties map to JSON names such as "lastUpdate".
    /// </summary>
    private static readonly JsonSerializerSettings JsonSettings = new() { ContractResolver = new CamelCasePropertyNamesContractResolver() };

    public HttpClient CreateClient(string url, ICredentials credentials)
    {
        var baseAddress = new Uri(url.Trim().TrimEnd('/') + "/");
        // 30 s per request instead of HttpClient's default of 100 s.
        var client = new HttpClient(handlerFactory.Create(credentials, url)) { BaseAddress = baseAddress, Timeout = TimeSpan.FromSeconds(30) };
        // A Bearer token takes precedence. Other credentials are asked for Basic at the base
        // address and sent with the first request, without waiting for a challenge.
        if (credentials is BearerCredential bearer)
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearer.AccessToken);
        else if (credentials?.GetCredential(baseAddress, "Basic") is { } c)
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{c.UserName}:{c.Password}")));
        // The caller owns the client and disposes it.
        return client;
    }

    /// <summary>Sends a request; an answer other than success throws <see cref="HttpStatusCodeException"/>.</summary>
    public static async Task<T> SendAsync<T>(HttpClient client, HttpMethod method, string path, object body, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(method, path);
        if (body != null)
            request.Content = new StringContent(JsonConvert.SerializeObject(body, JsonSettings), Encoding.UTF8, "application/json");
        using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
        var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        // The exception carries status and headers, so callers can read WWW-Authenticate from a
        // 401.
        if (!response.IsSuccessStatusCode)
            throw new HttpStatusCodeException(response.StatusCode, response.Headers,
                $"{client.BaseAddress}{path} answered {(int)response.StatusCode} {response.ReasonPhrase}.");
        return JsonConvert.DeserializeObject<T>(text, JsonSettings);
    }

    /// <summary>The server's version; null when what answers is not a ManicTime Server.</summary>
    public async Task<Version> GetVersionAsync(string url, CancellationToken cancellationToken)
    {
        // Sent without credentials: the version is read before any sign-in.
        using var client = CreateClient(url, null);
        try
        {
            // A failure status, bad JSON, or a missing or unparsable "version" gives null. Network
            // errors and cancellation still throw.
            return Version.TryParse((await SendAsync<JObject>(client, HttpMethod.Get, "api/version", null, cancellationToken).ConfigureAwait(false))?["version"]?.ToString(), out var v) ? v : null;
        }
        catch (Exception e) when (e is HttpStatusCodeException or JsonException)
        {
            return null;
        }
    }

    /// <summary>The devices that have published to the server.</summary>
    public async Task<DeviceEnvironment[]> GetDevicesAsync(string url, ICredentials credentials, CancellationToken cancellationToken)
    {
        // Null credentials ask unsigned, and a 401 then lists the accepted sign-in types.
        using var client = CreateClient(url, credentials);
        // Each device entry is read from "id", "name" and "lastUpdate".
        return (await SendAsync<JArray>(client, HttpMethod.Get, "api/devices", null, cancellationToken).ConfigureAwait(false))
            .Select(d => new DeviceEnvironment((string)d["id"], (string)d["name"], d["lastUpdate"].ToObject<DateTimeOffset>()))
            .ToArray();
    }
}
