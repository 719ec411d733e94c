namespace Oblatix.ManicTime.Shared.Http;

public partial class HttpStatusCodeException
{
}
