namespace Oblatix.ManicTime.Shared.Http.HttpRequestSending;

public partial interface IHttpMessageHandlerFactory
{
}
