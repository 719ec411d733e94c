namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

/// <summary>The server refused the stored credentials.</summary>
public class UnauthorizedException : Exception
{
    public UnauthorizedException() { }

    /// <summary>
    /// innerException may be left out and is then null.
    /// </summary>
    public UnauthorizedException(string message, Exception innerException = null) : base(message, innerException) { }
}
