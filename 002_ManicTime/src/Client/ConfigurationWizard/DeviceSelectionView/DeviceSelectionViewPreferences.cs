namespace ManicTime.Client.ConfigurationWizard.DeviceSelectionView;

public class DeviceSelectionViewPreferences
{
    public bool Skip { get; init; }
    public bool ShowTagMergeWarning { get; init; }
    public DeviceEnvironment[] Environments { get; init; }
    /// <summary>
    /// Set to DeviceAlreadyPublished while a takeover of this device is unacknowledged.
    /// </summary>
    public DeviceSelectionDialogPrompt? ShowPrompt { get; init; }
    public bool ShowTakeoverPromptOnConfirm { get; init; }
}
