using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

namespace ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;

/// <summary>
/// Adds no members to IConfigurationView.
/// </summary>
public interface IConfigurationSourceConfigurationView : IConfigurationView
{
}
