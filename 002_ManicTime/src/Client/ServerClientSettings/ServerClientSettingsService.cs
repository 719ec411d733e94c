using ManicTime.Client.ServerCommunication;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.ServerClientSettings;

/// <summary>Fetches the client settings the server gives its clients and keeps them under "serverClientSettings" (a layer of GlobalAppSettings).</summary>
public class ServerClientSettingsService(GlobalAppSettings appSettings, ServerConnection connection)
{
    public const string SettingsKey = GlobalAppSettings.ServerClientSettingsKey;

    public async Task UpdateClientSettings(CancellationToken cancellationToken = default)
    {
        // Needs a configured server and throws before any request without one.
        var server = appSettings.GetSnapshot().GetServer() ?? throw new InvalidOperationException("No server is configured.");
        using var client = connection.CreateClient(server.Url, server.Credentials);
        var settings = await ServerConnection.SendAsync<JObject>(client, HttpMethod.Get, "api/clientSettings", null, cancellationToken).ConfigureAwait(false);
        // The updater is taken only after the fetch succeeds, so a failed request leaves settings
        // unchanged.
        using var updater = await appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
        // The server's answer is stored whole under SettingsKey.
        updater.Update(SettingsKey, settings);
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }
}
