using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.Cloud.CloudAuthentication;
using ManicTime.Client.Synchronization;

namespace ManicTime.Client.Tracker.ConfigurationWizard.Configuration;

/// <summary>
/// The wizard's logic behind the views: each Configure… gives a view its preferences and buttons,
/// each Confirm… turns its input into the next state (and saves what the wizard set up).
/// </summary>
public class ConfigurationService
{
    public ConfigurationState InitializeState(ConfigurationMode configurationMode, ConfigurationOpenReason openReason)
        => throw new NotImplementedException("issue 3");

    public Task ExitAsync() => throw new NotImplementedException("issue 3");

    public (ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?) ConfigureConfigurationSourceView(ConfigurationState state)
        => throw new NotImplementedException("issue 3");

    public ConfigurationState ConfirmConfigurationSourceView(ConfigurationState state, ConfigurationSource configurationSource)
        => throw new NotImplementedException("issue 3");

    public (ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?) ConfigureLocalLicenseView(ConfigurationState state)
        => throw new NotImplementedException("issue 3");

    /// <summary>A refused license comes back as the error, with the state unchanged.</summary>
    public (ConfigurationState, LicenseError?) ConfirmLocalLicenseView(ConfigurationState state, CreateLicense license)
        => throw new NotImplementedException("issue 3");

    public Task<(ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?)> ConfigureFinishConfigurationViewAsync(ConfigurationState state, CancellationToken cancellationToken)
        => throw new NotImplementedException("issue 3");

    public (ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?) ConfigureServerAddressView(ConfigurationState state)
        => throw new NotImplementedException("issue 6");

    public Task<ConfigurationState> ConfirmServerAddressViewAsync(ConfigurationState state, string url, CancellationToken cancellationToken)
        => throw new NotImplementedException("issue 6");

    public Task<(ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?)> ConfigureAuthMethodSelectionViewAsync(ConfigurationState state, CancellationToken cancellationToken)
        => throw new NotImplementedException("issue 6");

    /// <summary>With no user name and password, signs in through the browser when webSignIn is set.</summary>
    public Task<ConfigurationState> ConfirmAuthMethodSelectionViewAsync(ConfigurationState state, string username, string password, bool webSignIn, CancellationToken cancellationToken)
        => throw new NotImplementedException("issue 6");

    /// <summary>Serves both the server credentials view and the cloud credentials view.</summary>
    public (ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?) ConfigureCredentialsView(ConfigurationState state)
        => throw new NotImplementedException("issue 6");

    public Task<ConfigurationState> ConfirmServerCredentialsViewAsync(ConfigurationState state, SettingsServer settingsServer, CancellationToken cancellationToken)
        => throw new NotImplementedException("issue 6");

    public Task<(ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?)> ConfigureDeviceSelectionViewAsync(bool acknowledgeTakeoverPrompt, ConfigurationState state, CancellationToken cancellationToken)
        => throw new NotImplementedException("issue 6");

    /// <summary>A null environment id publishes as a new device.</summary>
    public ConfigurationState ConfirmDeviceSelectionView(ConfigurationState state, bool acknowledgeTakeover, string environmentId, DeviceSelectionViewPreferences preferences)
        => throw new NotImplementedException("issue 6");

    public Task<(ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?)> ConfigurePublishSettingsViewAsync(ConfigurationState state, CancellationToken cancellationToken)
        => throw new NotImplementedException("issue 6");

    public ConfigurationState ConfirmPublishSettingsView(ConfigurationState state, SettingsServerTimeline[] timelines, bool publishScreenshots, bool editServer)
        => throw new NotImplementedException("issue 6");

    public Task<ConfigurationState> ConfirmCloudCredentialsViewAsync(ConfigurationState state, CloudAuthorizationData authorizationData, CancellationToken cancellationToken)
        => throw new NotImplementedException("issue 7");
}
