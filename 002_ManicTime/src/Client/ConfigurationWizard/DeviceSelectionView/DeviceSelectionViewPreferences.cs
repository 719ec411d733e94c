namespace ManicTime.Client.ConfigurationWizard.DeviceSelectionView;

public partial class DeviceSelectionViewPreferences
{
}
