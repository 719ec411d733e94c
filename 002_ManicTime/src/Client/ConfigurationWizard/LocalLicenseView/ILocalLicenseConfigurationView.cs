using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

namespace ManicTime.Client.ConfigurationWizard.LocalLicenseView;

/// <summary>
/// Adds no members to IConfigurationView.
/// </summary>
public interface ILocalLicenseConfigurationView : IConfigurationView
{
}
