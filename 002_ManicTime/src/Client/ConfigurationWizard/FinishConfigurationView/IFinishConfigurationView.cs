using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

namespace ManicTime.Client.ConfigurationWizard.FinishConfigurationView;

/// <summary>
/// Adds no members to IConfigurationView.
/// </summary>
public interface IFinishConfigurationView : IConfigurationView
{
}
