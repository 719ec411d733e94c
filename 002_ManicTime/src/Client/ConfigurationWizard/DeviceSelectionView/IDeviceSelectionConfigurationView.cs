namespace ManicTime.Client.ConfigurationWizard.DeviceSelectionView;

public partial interface IDeviceSelectionConfigurationView
{
}
