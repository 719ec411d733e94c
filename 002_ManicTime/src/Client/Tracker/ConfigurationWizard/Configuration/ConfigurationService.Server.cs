using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Duende.IdentityModel.OidcClient;
using ManicTime.Client.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.AuthMethodSelectionView;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.ConfigurationWizard.PublishSettingsView;
using ManicTime.Client.ConfigurationWizard.ServerAddressView;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.Cloud.CloudAuthentication;
using ManicTime.Client.Licensing.Cloud.Settings;
using ManicTime.Client.ServerClientSettings;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.ServerCommunication.MultiMethodAuth;
using ManicTime.Client.ServerCommunication.V3;
using ManicTime.Client.Settings;
using ManicTime.Client.Synchronization;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Http;
using IHttpMessageHandlerFactory = Oblatix.ManicTime.Shared.Http.HttpRequestSending.IHttpMessageHandlerFactory;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace ManicTime.Client.Tracker.ConfigurationWizard.Configuration;

/// <summary>
/// The server path: the server being set up is kept here between the steps and saved in settings when the wizard
/// finishes. Opened for the stored server (server configuration), it goes straight to the publish settings, whose
/// "Configure connection" reopens it (manually) from the address step; opened because the server refused the stored
/// credentials, it asks for them only. A server that offers the web sign-in (Bearer) names its sign-in authority; its
/// access token becomes the server's credentials.
/// </summary>
public partial class ConfigurationService
{
    private readonly GlobalAppSettings _appSettings;
    private readonly ServerConnection _connection;
    private readonly ServerUnauthorizedAuthenticationTypesCache _authenticationTypes;
    private readonly IBrowserLauncher _browserLauncher;
    private readonly IHttpMessageHandlerFactory _handlerFactory;
    private readonly ServerClientSettingsService _serverClientSettingsService;
    /// <summary>
    /// Authority from the last Bearer challenge; null until a server names one.
    /// </summary>
    private string _authority;
    /// <summary>
    /// The server being set up. Null means the stored server is still the one in use.
    /// </summary>
    private SettingsServer _server;
    /// <summary>
    /// Set only by device selection, and only then saved along with the server.
    /// </summary>
    private ServerDevice _device;

    /// <summary>The container's constructor, with what the server, web sign-in and cloud parts need.</summary>
    public ConfigurationService(ILicenseProvider licenseProvider, GlobalAppSettings appSettings, ServerConnection connection,
        ServerUnauthorizedAuthenticationTypesCache authenticationTypes, CloudLicenseService cloudLicenseService, IBrowserLauncher browserLauncher,
        IHttpMessageHandlerFactory handlerFactory, ServerClientSettingsService serverClientSettingsService) : this(licenseProvider)
    {
        // Runs after the this(licenseProvider) constructor.
        _appSettings = appSettings;
        _connection = connection;
        _authenticationTypes = authenticationTypes;
        _cloudLicenseService = cloudLicenseService;
        _browserLauncher = browserLauncher;
        _handlerFactory = handlerFactory;
        _serverClientSettingsService = serverClientSettingsService;
    }

    /// <summary>
    /// Read fresh each time, so a committed change shows at once.
    /// </summary>
    private SettingsServer StoredServer => _appSettings.GetSnapshot().GetServer();

    /// <summary>
    /// The server being set up takes precedence over the stored one.
    /// </summary>
    private SettingsServer Server => _server ?? StoredServer;

    /// <summary>
    /// In credentials-only mode the address, device and publish steps are skipped, while the
    /// sign-in method and credentials steps still run.
    /// </summary>
    private bool CredentialsOnly(ConfigurationState state) => state.OpenReason == ConfigurationOpenReason.CredentialsRequired && StoredServer != null;

    /// <summary>
    /// A kept stored server skips the address and device steps. This covers credentials-only mode,
    /// or server configuration with a stored server when not opened manually.
    /// </summary>
    private bool StoredServerKept(ConfigurationState state) =>
        CredentialsOnly(state) || (state.Mode == ConfigurationMode.ServerConfiguration && state.OpenReason != ConfigurationOpenReason.Manual && StoredServer != null);

    /// <summary>
    /// Tag is published as a server timeline and the others as device timelines. This list is also
    /// the default selection.
    /// </summary>
    private static readonly (TimelineSchema Schema, TimelineHome Home)[] PublishableTimelines =
    [
        (ChangeLogSchemas.Application, TimelineHome.Device), (ChangeLogSchemas.Document, TimelineHome.Device),
        (ChangeLogSchemas.ComputerUsage, TimelineHome.Device), (ChangeLogSchemas.Tag, TimelineHome.Server),
    ];

    public (ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?) ConfigureServerAddressView(ConfigurationState state)
        => (state with
        {
            ServerAddressViewPreferences = new ServerAddressViewPreferences
            {
                Skip = StoredServerKept(state),
                Url = state.ServerAddressViewPreferences?.Url ?? Server?.Url ?? "http://",
            }
        }, ConfigurationButtons.Basic, null);

    /// <summary>Unreachable servers throw; servers older than the tag timeline throw <see cref="ServerVersionNotSupportedException"/>.</summary>
    public async Task<ConfigurationState> ConfirmServerAddressViewAsync(ConfigurationState state, string url, CancellationToken cancellationToken)
    {
        url = url.TrimEnd('/');
        var minVersion = ServerFeatures.GetMinServerVersionForFeature(ServerFeatures.ServerTagTimeline);
        // A null version, meaning not a ManicTime Server, fails just like one that is too old.
        if (await _connection.GetVersionAsync(url, cancellationToken).ConfigureAwait(false) is not { } version || version < minVersion)
            throw new ServerVersionNotSupportedException($"{url} is not a ManicTime Server of version {minVersion} or later.");
        // A different address drops the server being set up, with its credentials and choices.
        if (Server?.Url != url)
            _server = null;
        return state with { ServerAddressViewPreferences = new ServerAddressViewPreferences { Url = url } };
    }

    /// <summary>Asks the server unsigned which sign-ins it takes; the step shows only when it offers the web sign-in (Bearer).</summary>
    public async Task<(ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?)> ConfigureAuthMethodSelectionViewAsync(ConfigurationState state, CancellationToken cancellationToken)
    {
        // A kept stored server skips the probe, except in credentials-only mode, which probes
        // again.
        var skip = StoredServerKept(state) && !CredentialsOnly(state);
        if (!skip)
        {
            try
            {
                // Unsigned request. Success means no sign-in is needed; a 401 lists the accepted
                // types in WWW-Authenticate.
                await _connection.GetDevicesAsync(ServerUrl(state), null, cancellationToken).ConfigureAwait(false);
                // An empty list means the server needs no sign-in.
                _authenticationTypes.UpdateAuthenticationTypes([]);
            }
            catch (HttpStatusCodeException e) when (e.StatusCode == HttpStatusCode.Unauthorized)
            {
                _authenticationTypes.UpdateAuthenticationTypes(e.Headers.GetAuthenticationTypes());
                // Taken from the Bearer challenge's authority="..." parameter. It is empty when
                // the parameter is missing and null when there is no Bearer challenge.
                _authority = e.Headers.WwwAuthenticate.Where(h => h.Scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase))
                    .Select(h => Regex.Match(h.Parameter ?? "", "authority=\"([^\"]*)\"").Groups[1].Value).FirstOrDefault();
            }
            // The step is shown only when Bearer is offered, matched case-insensitively. Errors
            // other than 401 propagate.
            skip = !_authenticationTypes.AuthenticationTypes.Contains("Bearer", StringComparer.OrdinalIgnoreCase);
        }
        return (state with
        {
            AuthMethodSelectionViewPreferences = new AuthMethodSelectionViewPreferences { Skip = skip, UserDefinedInDeploymentFile = !_appSettings.GetSnapshot().CanUpdate(GlobalAppSettingsExtensions.ServerKey) }
        }, ConfigurationButtons.Basic, null);
    }

    /// <summary>With no user name and password, signs in through the browser when webSignIn is set.</summary>
    public async Task<ConfigurationState> ConfirmAuthMethodSelectionViewAsync(ConfigurationState state, string username, string password, bool webSignIn, CancellationToken cancellationToken)
    {
        // With neither a user name nor web sign-in, the state and the server stay as they are.
        if (username == null && !webSignIn)
            return state;
        // A given user name takes precedence over webSignIn.
        var credentials = username != null ? new NetworkCredential(username, password) : (ICredentials)new BearerCredential(await WebSignInAsync(cancellationToken).ConfigureAwait(false));
        var url = ServerUrl(state);
        // The same URL keeps the id, timelines and screenshots choice, and swaps only the
        // credentials. A new URL starts a fresh server with a new id and no timelines.
        _server = Server is { } known && known.Url == url ? known with { Credentials = credentials } : new SettingsServer(Guid.NewGuid().ToString(), url, credentials, [], false);
        return state;
    }

    /// <summary>OpenID Connect (code flow with PKCE) against the authority the server named, answered on a free loopback port.</summary>
    private async Task<string> WebSignInAsync(CancellationToken cancellationToken)
    {
        // Port 0 lets the OS pick a free loopback port. The listener is stopped right away; only
        // its port is kept for the redirect URI.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var redirectUri = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        // The scope has no offline_access, so unlike CloudClient no refresh token is asked for.
        var result = await new OidcClient(new OidcClientOptions
        {
            Authority = _authority ?? throw new MultiMethodAuthenticationException("The server named no sign-in authority."),
            ClientId = "ManicTime.Tracker.Mac",
            RedirectUri = redirectUri,
            Scope = "openid profile email",
            Browser = new OIDCAuthenticationBrowser(_browserLauncher.Launch, cancellationToken, null, null, false, null, null),
            BackchannelHandler = _handlerFactory.Create(null, _authority),
        }).LoginAsync(new LoginRequest(), cancellationToken).ConfigureAwait(false);
        // Cancelling in the browser surfaces as cancellation, not as a sign-in failure.
        if (result.Error == "UserCancel")
            throw new OperationCanceledException();
        return result.IsError ? throw new MultiMethodAuthenticationException($"Web sign-in failed: {result.Error}") : result.AccessToken;
    }

    /// <summary>
    /// The typed address first, else the server being set up, else the stored one. Null when there
    /// is none.
    /// </summary>
    private string ServerUrl(ConfigurationState state) => state.ServerAddressViewPreferences?.Url ?? Server?.Url;

    /// <summary>Serves both the server credentials view and the cloud credentials view.</summary>
    public (ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?) ConfigureCredentialsView(ConfigurationState state)
    {
        // For the Cloud source, this entry point serves the cloud credentials view instead.
        if (state.Source == ConfigurationSource.Cloud)
            return ConfigureCloudCredentialsView(state);
        var url = ServerUrl(state);
        // Stored user name and password prefill the view only when they belong to this URL.
        var credentials = Server?.Url == url ? Server?.Credentials?.GetCredential(new Uri(url), "Basic") : null;
        var canUpdate = _appSettings.GetSnapshot().CanUpdate(GlobalAppSettingsExtensions.ServerKey);
        // Skipped for a kept stored server outside credentials-only mode, or after a web sign-in
        // for this URL. The URL is never editable here, and the user name only when settings allow
        // updating the server.
        return (state with
        {
            CredentialsViewPreferences = new CredentialsViewPreferences
            {
                Skip = (StoredServerKept(state) && !CredentialsOnly(state)) || (_server?.Url == url && _server.Credentials is BearerCredential),
                Url = url,
                DisableEditServer = true,
                Username = state.CredentialsViewPreferences?.Username ?? credentials?.UserName ?? string.Empty,
                Password = state.CredentialsViewPreferences?.Password ?? credentials?.Password ?? string.Empty,
                DisableEditUser = !canUpdate,
            }
        }, ConfigurationButtons.Basic, null);
    }

    /// <summary>The tested server; the same server keeps its id, timelines and screenshots choice.</summary>
    public Task<ConfigurationState> ConfirmServerCredentialsViewAsync(ConfigurationState state, SettingsServer settingsServer, CancellationToken cancellationToken)
    {
        // The same URL keeps the known server's id, timelines and screenshots choice; only the
        // credentials change.
        _server = Server is { } known && known.Url == settingsServer.Url ? known with { Credentials = settingsServer.Credentials } : settingsServer;
        // Prefill values for the view, null when the credentials give none for Basic.
        var credentials = settingsServer.Credentials.GetCredential(new Uri(settingsServer.Url), "Basic");
        return Task.FromResult(state with
        {
            CredentialsViewPreferences = new CredentialsViewPreferences { Url = settingsServer.Url, Username = credentials?.UserName, Password = credentials?.Password }
        });
    }

    /// <summary>
    /// The server's devices, latest first. When this device already publishes there, the user is asked first whether the
    /// server's data is to replace this machine's; then it goes on publishing as itself.
    /// </summary>
    public async Task<(ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?)> ConfigureDeviceSelectionViewAsync(bool acknowledgeTakeoverPrompt, ConfigurationState state, CancellationToken cancellationToken)
    {
        // A kept stored server fetches no devices, and _device stays unset, so the saved device is
        // not changed.
        if (StoredServerKept(state))
            return (state with { DeviceSelectionViewPreferences = new DeviceSelectionViewPreferences { Skip = true, Environments = [] } }, ConfigurationButtons.Basic, null);

        // Needs Server to be set. Devices are sorted with the newest update first.
        var environments = (await _connection.GetDevicesAsync(Server.Url, Server.Credentials, cancellationToken).ConfigureAwait(false))
            .OrderByDescending(e => e.LastUpdateTime).ToArray();
        // This device already publishes when the saved device id is among the server's
        // environments.
        var published = _appSettings.GetSnapshot().Get<ServerDevice>(ServerDevice.SettingsKey) is { } device && environments.Any(e => e.EnvironmentId == device.Id);
        // An already published device skips the choice, and the prompt disappears once
        // acknowledged. The tag merge warning shows whenever the server has any device.
        return (state with
        {
            DeviceSelectionViewPreferences = new DeviceSelectionViewPreferences
            {
                Skip = published,
                ShowPrompt = published && !acknowledgeTakeoverPrompt ? DeviceSelectionDialogPrompt.DeviceAlreadyPublished : null,
                Environments = environments,
                ShowTagMergeWarning = environments.Length > 0,
            }
        }, ConfigurationButtons.Basic, null);
    }

    /// <summary>A null environment id publishes as a new device; an existing one is taken over once the user has acknowledged it.</summary>
    public ConfigurationState ConfirmDeviceSelectionView(ConfigurationState state, bool acknowledgeTakeover, string environmentId, DeviceSelectionViewPreferences preferences)
    {
        // Picking an existing device without acknowledgement only raises the takeover prompt and
        // sets no device yet.
        if (!preferences.Skip && environmentId != null && !acknowledgeTakeover)
            return state with
            {
                DeviceSelectionViewPreferences = new DeviceSelectionViewPreferences
                {
                    Environments = preferences.Environments, ShowTagMergeWarning = preferences.ShowTagMergeWarning, ShowTakeoverPromptOnConfirm = true,
                }
            };
        // When the step was skipped, _device is left as it was.
        if (!preferences.Skip)
            _device = environmentId == null
                ? new ServerDevice(Guid.NewGuid().ToString(), Environment.MachineName)
                : new ServerDevice(environmentId, preferences.Environments.First(e => e.EnvironmentId == environmentId).DisplayName);
        return state with { DeviceSelectionViewPreferences = preferences };
    }

    public Task<(ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?)> ConfigurePublishSettingsViewAsync(ConfigurationState state, CancellationToken cancellationToken)
    {
        var snapshot = _appSettings.GetSnapshot();
        var server = Server;
        var canUpdate = snapshot.CanUpdate(GlobalAppSettingsExtensions.ServerKey);
        // Null or empty server timelines preselect every publishable timeline. Server editing
        // commands show only when the stored server is kept and settings allow updating it.
        return Task.FromResult<(ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?)>((state with
        {
            PublishSettingsViewPreferences = new PublishSettingsViewPreferences
            {
                Skip = CredentialsOnly(state),
                AvailableTimelines = PublishableTimelines.Select(t => new SettingsServerTimeline(t.Schema.Type.Name, t.Home)).ToArray(),
                PublishTimelineTypes = server.Timelines is { Length: > 0 } timelines ? timelines.Select(t => t.SchemaName).ToArray() : PublishableTimelines.Select(t => t.Schema.Type.Name).ToArray(),
                CanUpdateTimelines = canUpdate,
                PublishScreenshots = server.PublishScreenshots,
                CanUpdatePublishScreenshots = canUpdate,
                ShowPublishScreenshots = true,
                ShowEditServerCommands = StoredServerKept(state) && canUpdate,
                ShowTagMergeWarning = state.DeviceSelectionViewPreferences?.ShowTagMergeWarning == true,
            }
        }, ConfigurationButtons.Basic, null));
    }

    public ConfigurationState ConfirmPublishSettingsView(ConfigurationState state, SettingsServerTimeline[] timelines, bool publishScreenshots, bool editServer)
    {
        // Only the server being set up changes; nothing is saved until SaveServerAsync.
        _server = Server.SetTimelines(timelines).SetPublishScreenshots(publishScreenshots);
        return state;
    }

    /// <summary>At the end of the server path: the server (and the device chosen) go into settings.</summary>
    private async Task SaveServerAsync(CancellationToken cancellationToken)
    {
        // Server and device are committed together in one update.
        using var updater = await _appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
        updater.SetServer(_server);
        // With no device chosen, the saved device stays as it was.
        if (_device != null)
            updater.Update(ServerDevice.SettingsKey, _device);
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }
}
