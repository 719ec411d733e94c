/*
 * Renders the device table from a fixed item array, filling a text field for each row and column
 * that NSTableView requests. TableDataSource reads its Count and TableSetup indexes it to find the
 * selected item.
 */
using AppKit;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView;

internal class TableDelegate : NSTableViewDelegate
{
    private readonly TableViewItem[] _values;
    private const string identifier = "myCellIdentifier";

    /// <summary>
    /// A negative index gives null because SelectedRow is -1 when nothing is selected; an index
    /// past the end still throws.
    /// </summary>
    public TableViewItem this[nint index] => index < 0 ? null : _values[index];
    public int Count => _values.Length;

    public TableDelegate(TableViewItem[] values)
    {
        _values = values;
    }

    public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
    {
        // MakeView hands back a recycled field with this identifier, or null on first use, so a
        // borderless, read-only field is built once and then reused.
        NSTextField nsTextField = (NSTextField)tableView.MakeView(identifier, this);
        if(nsTextField == null)
        {
            nsTextField = new NSTextField();
            nsTextField.Identifier = identifier;
            nsTextField.Bordered = false;
            nsTextField.Selectable = true;
            nsTextField.DrawsBackground = false;
            nsTextField.Editable = false;
        }

        if(tableColumn.Identifier == "device")
        {
            nsTextField.StringValue = this[row].DeviceDisplay;
        }
        else if(tableColumn.Identifier == "lastUpdated")
        {
            nsTextField.StringValue = this[row].LastUpdateDisplay;
        }

        nsTextField.Cell.Wraps = false;
        return nsTextField;
    }
}
