using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

namespace ManicTime.Client.ConfigurationWizard.ServerAddressView;

/// <summary>
/// Adds no members to IConfigurationView.
/// </summary>
public interface IServerAddressConfigurationView : IConfigurationView
{
}
