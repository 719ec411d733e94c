namespace ManicTime.Client.ConfigurationWizard.ServerCredentialsView;

public class CredentialsViewPreferences
{
    public bool Skip { get; init; }
    public string Url { get; init; }
    public bool DisableEditServer { get; init; }
    public string Username { get; init; }
    /// <summary>
    /// Plain text, prefilled from the Basic credentials of the same server.
    /// </summary>
    public string Password { get; init; }
    public bool DisableEditUser { get; init; }
}
