namespace ManicTime.Client.ConfigurationWizard.ServerCredentialsView;

/// <summary>Signs in to a sync server and checks its version.</summary>
public class TestServerConnection
{
    public Task<SettingsServer> TestAsync(string url, string username, string password, Version minServerVersion, CancellationToken cancellationToken)
        => throw new NotImplementedException("issue 6");
}
