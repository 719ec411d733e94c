using ManicTime.Client.ConfigurationWizard.AuthMethodSelectionView;
using ManicTime.Client.ConfigurationWizard.CloudCredentialsView;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Client.ConfigurationWizard.LocalLicenseView;
using ManicTime.Client.ConfigurationWizard.PublishSettingsView;
using ManicTime.Client.ConfigurationWizard.ServerAddressView;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;

namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

/// <summary>
/// The wizard's step machine: which view comes next and with which buttons. The source view comes first; the chosen
/// source gives the steps after it. A view that is skipped is confirmed at once; when the last view is confirmed, the
/// wizard is done (no next view).
/// </summary>
public class ConfigurationControllerState
{
    private readonly Func<IConfigurationView>[] _views;
    private ConfigurationState _state;
    private IConfigurationView _currentView;
    private int _currentStep = -1;

    private ConfigurationControllerState(ConfigurationState initialState, Func<IConfigurationView>[] views)
    {
        _state = initialState;
        _views = views;
    }

    /// <summary>Null leaves the buttons as the previous step set them.</summary>
    public ConfigurationButtons? ButtonConfiguration { get; private set; }

    public static ConfigurationControllerState Create(
        ConfigurationState initialState,
        Func<IConfigurationSourceConfigurationView> configurationSourceView,
        Func<ILocalLicenseConfigurationView> localLicenseView,
        Func<ICloudCredentialsConfigurationView> cloudCredentialsView,
        Func<IDeviceSelectionConfigurationView> deviceSelectionView,
        Func<IPublishSettingsConfigurationView> publishSettingsView,
        Func<IServerCredentialsConfigurationView> serverCredentialsView,
        Func<IServerAddressConfigurationView> serverAddressView,
        Func<IAuthMethodSelectionConfigurationView> authMethodSelectionView,
        Func<IFinishConfigurationView> finishConfigurationView)
        => new(initialState, [configurationSourceView, localLicenseView, cloudCredentialsView, deviceSelectionView,
            publishSettingsView, serverCredentialsView, serverAddressView, authMethodSelectionView, finishConfigurationView]);

    // Indexes into _views, in the order of each source's steps.
    private static int[] Steps(ConfigurationSource? source) => source switch
    {
        ConfigurationSource.Local => [0, 1, 8],
        ConfigurationSource.Server => [0, 6, 7, 5, 3, 4, 1, 8],
        ConfigurationSource.Cloud => [0, 2, 3, 4, 8],
        _ => [0],
    };

    /// <summary>
    /// Confirms the current view and configures the next one. A view that refuses its input or its configuration by
    /// cancelling (while the token is not cancelled) keeps the wizard on the current view.
    /// </summary>
    public async Task<(ConfigurationResponseAction? responseAction, IConfigurationView nextView, ConfigurationControllerState controllerState)> DoMakeStepAsync(
        object owner, CancellationToken cancellationToken)
    {
        try
        {
            var state = _currentView == null ? _state : await _currentView.ConfirmAsync(_state, cancellationToken).ConfigureAwait(false);
            for (var step = _currentStep + 1; step < Steps(state.Source).Length; step++)
            {
                var view = _views[Steps(state.Source)[step]]();
                var result = await view.ConfigureAsync(state, cancellationToken).ConfigureAwait(false);
                if (result.IsSkipped)
                {
                    state = await view.ConfirmAsync(state, cancellationToken).ConfigureAwait(false);
                    continue;
                }

                (_state, _currentView, _currentStep, ButtonConfiguration) = (state, view, step, result.Buttons);
                return (result.ResponseAction, view, this);
            }

            (_state, _currentView) = (state, null);
            return (null, null, this);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested && _currentView != null)
        {
            return (null, _currentView, this);
        }
    }
}
