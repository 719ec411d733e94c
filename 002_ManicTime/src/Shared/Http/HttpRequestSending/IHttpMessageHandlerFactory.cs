using System.Net;

namespace Oblatix.ManicTime.Shared.Http.HttpRequestSending;

public interface IHttpMessageHandlerFactory
{
    HttpMessageHandler Create(ICredentials credentials, string hostUrl);
}
