/*
 * Immutable row model for the device table: EnvironmentId travels with the row but is not
 * displayed, while both preformatted strings fill the two columns.
 */
namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView;

internal class TableViewItem
{
    public string EnvironmentId { get; }
    public string DeviceDisplay { get; }
    public string LastUpdateDisplay { get; }

    public TableViewItem(
        string environmentId,
        string deviceDisplay,
        string lastUpdateDisplay)
    {
        EnvironmentId = environmentId;
        DeviceDisplay = deviceDisplay;
        LastUpdateDisplay = lastUpdateDisplay;
    }
}
