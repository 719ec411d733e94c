namespace Oblatix.ManicTime.Shared;

public partial class ManicTimeAuthenticationException
{
}
