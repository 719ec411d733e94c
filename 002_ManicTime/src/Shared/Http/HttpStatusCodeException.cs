using System.Net;
using System.Net.Http.Headers;

namespace Oblatix.ManicTime.Shared.Http;

public class HttpStatusCodeException(HttpStatusCode statusCode, HttpResponseHeaders headers, string message)
    : Exception(message)
{
    public HttpStatusCode StatusCode { get; } = statusCode;
    public HttpResponseHeaders Headers { get; } = headers;
}
