using ManicTime.Client.ConfigurationWizard.AuthMethodSelectionView;
using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Client.ConfigurationWizard.LocalLicenseView;
using ManicTime.Client.ConfigurationWizard.PublishSettingsView;
using ManicTime.Client.ConfigurationWizard.ServerAddressView;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;

namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

/// <summary>The wizard's state between steps: what each view is to show.</summary>
public record ConfigurationState
{
    /// <summary>
    /// ServerConfiguration keeps the stored server unless OpenReason is Manual.
    /// </summary>
    public ConfigurationMode Mode { get; init; }
    /// <summary>
    /// CredentialsRequired with a stored server limits the server path to signing in again.
    /// </summary>
    public ConfigurationOpenReason OpenReason { get; init; }
    /// <summary>Where the configuration comes from; null until it is chosen.</summary>
    public ConfigurationSource? Source { get; init; }
    /// <summary>
    /// Each preferences object is replaced whole through with-expressions. Read them with null
    /// checks, because a view's preferences may still be null before its step ran.
    /// </summary>
    public ConfigurationSourceViewPreferences ConfigurationSourceViewPreferences { get; init; }
    public LocalLicenseViewPreferences LocalLicenseViewPreferences { get; init; }
    public ServerAddressViewPreferences ServerAddressViewPreferences { get; init; }
    public AuthMethodSelectionViewPreferences AuthMethodSelectionViewPreferences { get; init; }
    public CredentialsViewPreferences CredentialsViewPreferences { get; init; }
    public DeviceSelectionViewPreferences DeviceSelectionViewPreferences { get; init; }
    public PublishSettingsViewPreferences PublishSettingsViewPreferences { get; init; }
    public FinishViewPreferences FinishViewPreferences { get; init; }
}
