using System.Net.Http.Headers;

namespace Oblatix.ManicTime.Shared.Http;

public static class HttpHeadersExtensions
{
    /// <summary>The schemes that a 401 answer offers (WWW-Authenticate).</summary>
    public static string[] GetAuthenticationTypes(this HttpResponseHeaders headers) =>
        headers.WwwAuthenticate.Select(a => a.Scheme).ToArray();
}
