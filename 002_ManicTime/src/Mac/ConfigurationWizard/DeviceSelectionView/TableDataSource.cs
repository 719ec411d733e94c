/*
 * Supplies the device table's row count by asking the shared TableDelegate, so rows counted always
 * match the items it renders.
 */
using AppKit;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView;

class TableDataSource : NSTableViewDataSource
{
    private readonly TableDelegate _tableDelegate;

    public TableDataSource(TableDelegate tableDelegate)
    {
        _tableDelegate = tableDelegate;
    }

    public override nint GetRowCount(NSTableView tableView)
    {
        return _tableDelegate.Count;
    }
}
