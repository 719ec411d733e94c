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

    /// <summary>Whether the stored licence lets the tracker run (the wizard can then be left).</summary>
    public bool IsLicenseValid() => licenseProvider.GetStatus().IsValid();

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
        return (state with { ConfigurationSourceViewPreferences = preferences }, ConfigurationButtons.StartupExit, null);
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

    public async Task<(ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?)> ConfigureFinishConfigurationViewAsync(ConfigurationState state, CancellationToken cancellationToken)
    {
        if (state.Source == ConfigurationSource.Server && _server != null)
        {
            await SaveServerAsync(cancellationToken).ConfigureAwait(false);
            // The server's client settings are fetched as at start, once the server is stored.
            await _serverClientSettingsService.UpdateClientSettings(cancellationToken).ConfigureAwait(false);
        }
        return (state with { FinishViewPreferences = new FinishViewPreferences() }, ConfigurationButtons.BasicDefaultFocus, null);
    }
}
