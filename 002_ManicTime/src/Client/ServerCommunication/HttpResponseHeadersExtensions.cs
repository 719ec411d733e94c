using System.Net.Http.Headers;

namespace ManicTime.Client.ServerCommunication;

public static class HttpResponseHeadersExtensions
{
    /// <summary>The schemes a 401 answer offers in its WWW-Authenticate headers.</summary>
    public static IReadOnlyList<string> GetAuthenticationTypes(this HttpResponseHeaders headers)
        => headers.WwwAuthenticate.Select(h => h.Scheme).ToList();
}
