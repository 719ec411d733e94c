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

/// <summary>The wizard's step machine: which view comes next and with which buttons.</summary>
public class ConfigurationControllerState
{
    /// <summary>Null leaves the buttons as the previous step set them.</summary>
    public ConfigurationButtons? ButtonConfiguration => throw new NotImplementedException("issue 3");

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
        => throw new NotImplementedException("issue 3");

    /// <summary>Confirms the current view and configures the next one.</summary>
    public Task<(ConfigurationResponseAction? responseAction, IConfigurationView nextView, ConfigurationControllerState controllerState)> DoMakeStepAsync(
        object owner, CancellationToken cancellationToken)
        => throw new NotImplementedException("issue 3");
}
