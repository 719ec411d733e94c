using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.Cloud.CloudAuthentication;
using ManicTime.Client.Licensing.Cloud.Settings;
using ManicTime.Client.ServerClientSettings;
using ManicTime.Client.ServerCommunication;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Tracker.ConfigurationWizard.Configuration;

/// <summary>The cloud path: the signed-in user's license comes from the cloud license server and is stored as the license.</summary>
public partial class ConfigurationService
{
    private readonly CloudLicenseService _cloudLicenseService;

    /// <summary>The sign-in view drives its own Next once the sign-in is done.</summary>
    private (ConfigurationState, ConfigurationButtons, ConfigurationResponseAction?) ConfigureCloudCredentialsView(ConfigurationState state)
        => (state, ConfigurationButtons.Basic, null);

    /// <summary>A refused license throws with the license server's reason, and nothing is stored.</summary>
    public async Task<ConfigurationState> ConfirmCloudCredentialsViewAsync(ConfigurationState state, CloudAuthorizationData authorizationData, CancellationToken cancellationToken)
    {
        var licenseData = await _cloudLicenseService.RequestLicenseAsync(authorizationData.AccessToken, cancellationToken).ConfigureAwait(false);
        if (licenseProvider.Update(new CreateLicense(LicenseType.SubscriptionCloud, authorizationData.UserName, null, licenseData)) is { } error)
            throw new CloudLicenseException($"The cloud license was not stored: {error}");
        return state;
    }
}
