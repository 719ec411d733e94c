namespace Oblatix.ManicTime.Shared;

public class ManicTimeAuthenticationException : Exception
{
    public ManicTimeAuthenticationException(string message, Exception innerException = null) : base(message, innerException)
    {
    }
}
