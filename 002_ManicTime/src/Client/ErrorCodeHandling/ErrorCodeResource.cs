namespace ManicTime.Client.ErrorCodeHandling;

public class ErrorCodeResource
{
    public string Message { get; set; }
    /// <summary>
    /// Null when the error has no help page.
    /// </summary>
    public string? HelpUrl { get; set; }
}
