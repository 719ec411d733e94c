using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Client.ConfigurationWizard.LocalLicenseView;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.Cloud.CloudAuthentication;
using ManicTime.Client.Synchronization;

namespace ManicTime.Client.Tracker.ConfigurationWizard.Configuration;

/// <summary>
/// The wizard's logic behind the views: each Configure… gives a view its preferences and buttons,
/// each Confirm… turns its input into the next state (and saves what the wizard set up).
/// </summary>
public partial class ConfigurationService(ILicenseProvider licenseProvider)
{
    /// <summary>A trial with this many days left or fewer is warned of.</summary>
    private const int TrialWarningDays = 5;

    /// <summary>Server configuration and a server's request for credentials go straight to the server.</summary>
    public ConfigurationState InitializeState(ConfigurationMode configurationMode, ConfigurationOpenReason openReason) => new()
    {
        Mode = configurationMode,
        OpenReason = openReason,
        Source = configurationMode == ConfigurationMode.ServerConfiguration
                 || openReason is ConfigurationOpenReason.CredentialsRequired or ConfigurationOpenReason.LicenseWindowClosed
            ? ConfigurationSource.Server
            : null,
    };

    /// <summary>Nothing of the local path runs on after the wizard.</summary>
    public Task ExitAsync() => Task.CompletedTask;

    public (ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?) ConfigureConfigurationSourceView(ConfigurationState state)
    {
        var license = licenseProvider.Get();
        var status = licenseProvider.GetStatus();
        var preferences = new ConfigurationSourceViewPreferences
        {
            Context = status == LicenseStatus.TrialExpired ? ConfigurationSourceViewPreferences.ConfigurationSourceContext.TrialLicenseExpired
                : license is { LicenseType: LicenseType.Trial, TrialDaysLeft: <= TrialWarningDays } ? ConfigurationSourceViewPreferences.ConfigurationSourceContext.ApproachingTrialsEnd
                : ConfigurationSourceViewPreferences.ConfigurationSourceContext.Initial,
            Skip = state.Source != null,
            PredeterminedConfigurationSource = state.Source,
        };
        return (state with { ConfigurationSourceViewPreferences = preferences }, status.IsValid() ? ConfigurationButtons.Basic : ConfigurationButtons.StartupExit, null);
    }

    public ConfigurationState ConfirmConfigurationSourceView(ConfigurationState state, ConfigurationSource configurationSource)
        => state with { Source = configurationSource };

    public (ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?) ConfigureLocalLicenseView(ConfigurationState state)
    {
        var license = licenseProvider.Get();
        var preferences = new LocalLicenseViewPreferences
        {
            License = license,
            IsLicenseValid = licenseProvider.GetStatus().IsValid(),
            CanChangeLicense = true,
            Message = license is { LicenseType: LicenseType.Trial, TrialDaysLeft: > 0 and <= TrialWarningDays }
                ? LocalLicenseViewPreferences.LocalLicenseMessage.TrialExpiresInDays
                : null,
        };
        return (state with { LocalLicenseViewPreferences = preferences }, ConfigurationButtons.Basic, null);
    }

    /// <summary>A refused license comes back as the error, with the state unchanged.</summary>
    public (ConfigurationState, LicenseError?) ConfirmLocalLicenseView(ConfigurationState state, CreateLicense license)
        => (state, licenseProvider.Update(license));

    public Task<(ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?)> ConfigureFinishConfigurationViewAsync(ConfigurationState state, CancellationToken cancellationToken)
        => Task.FromResult<(ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?)>(
            (state with { FinishViewPreferences = new FinishViewPreferences() }, ConfigurationButtons.BasicDefaultFocus, null));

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
        => state.Source == ConfigurationSource.Cloud ? ConfigureCloudCredentialsView(state) : throw new NotImplementedException("issue 6");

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
}
