namespace ManicTime.Client.ConfigurationWizard.DeviceSelectionView;

public static partial class DeviceSelectionDialogPrompt
{
}
