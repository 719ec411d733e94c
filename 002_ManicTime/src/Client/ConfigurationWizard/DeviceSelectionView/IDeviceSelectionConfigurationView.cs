using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

namespace ManicTime.Client.ConfigurationWizard.DeviceSelectionView;

/// <summary>
/// Adds no members to IConfigurationView.
/// </summary>
public interface IDeviceSelectionConfigurationView : IConfigurationView
{
}
