using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

namespace ManicTime.Client.ConfigurationWizard.ServerCredentialsView;

/// <summary>
/// Adds no members to IConfigurationView.
/// </summary>
public interface IServerCredentialsConfigurationView : IConfigurationView
{
}
