namespace ManicTime.Client.ConfigurationWizard.DeviceSelectionView;

/// <summary>Ordered: values below DeviceAlreadyPublished are reported as ServerKnowsThisDevice.</summary>
public enum DeviceSelectionDialogPrompt
{
    ServerKnowsThisDevice,
    DeviceAlreadyPublished,
}
