using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

namespace ManicTime.Client.ConfigurationWizard.PublishSettingsView;

/// <summary>
/// Adds no members to IConfigurationView.
/// </summary>
public interface IPublishSettingsConfigurationView : IConfigurationView
{
}
