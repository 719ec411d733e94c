using System.Net;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.ServerCommunication.V3;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Http;

namespace ManicTime.Client.ConfigurationWizard.ServerCredentialsView;

/// <summary>Signs in to a sync server and checks its version.</summary>
public class TestServerConnection(ServerConnection connection)
{
    public async Task<SettingsServer> TestAsync(string url, string username, string password, Version minServerVersion, CancellationToken cancellationToken)
    {
        url = url.Trim().TrimEnd('/');
        var version = await connection.GetVersionAsync(url, cancellationToken).ConfigureAwait(false);
        // A null version means whatever answered is not a ManicTime Server at all.
        if (version == null || version < minServerVersion)
            throw new ServerVersionNotSupportedException($"{url} is not a ManicTime Server of version {minServerVersion} or later (it answers {version?.ToString() ?? "no version"}).");

        var credentials = new NetworkCredential(username, password);
        try
        {
            // Only a signed request that succeeds proves the credentials. The device list itself
            // is dropped.
            await connection.GetDevicesAsync(url, credentials, cancellationToken).ConfigureAwait(false);
        }
        catch (HttpStatusCodeException e) when (e.StatusCode == HttpStatusCode.Unauthorized)
        {
            // Other HTTP failures pass through unchanged.
            throw new ManicTimeAuthenticationException("The server refused the user name or password.", e);
        }

        // Gets a fresh id and no timelines. The wizard keeps an existing server's id when the URL
        // matches.
        return new SettingsServer(Guid.NewGuid().ToString(), url, credentials, [], false);
    }
}
