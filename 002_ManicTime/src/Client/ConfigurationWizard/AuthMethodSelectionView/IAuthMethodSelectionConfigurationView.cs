using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

namespace ManicTime.Client.ConfigurationWizard.AuthMethodSelectionView;

/// <summary>
/// Adds no members to IConfigurationView; it only names the sign-in method step.
/// </summary>
public interface IAuthMethodSelectionConfigurationView : IConfigurationView
{
}
