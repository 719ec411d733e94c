/*
 * Builds the device-selection table inside a scroll view and keeps the table so the caller can
 * read the chosen item, dim it or dispose it. SetupTableView must run first, since every other
 * member uses the table it creates.
 */
using System;
using AppKit;
using CoreGraphics;

namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView;

internal class TableSetup : IDisposable
{
    private NSTableView _tableView;

    /// <summary>
    /// Resolves the selected row through the delegate's indexer, so a SelectedRow of -1 yields
    /// null.
    /// </summary>
    public TableViewItem SelectedItem => ((TableDelegate)_tableView.Delegate)[_tableView.SelectedRow];

    internal NSView SetupTableView(CGRect frame, TableViewItem[] items)
    {
        _tableView = new NSTableView { Frame = frame };

        NSTableColumn deviceColumn = new NSTableColumn("device");
        deviceColumn.HeaderCell.StringValue = "Device";
        deviceColumn.Width = 140;

        NSTableColumn lastUpdatedColumn = new NSTableColumn("lastUpdated");
        lastUpdatedColumn.HeaderCell.StringValue = "Last updated";
        lastUpdatedColumn.Width = 220;

        _tableView.AddColumn(deviceColumn);
        _tableView.AddColumn(lastUpdatedColumn);

        TableDelegate tableDelegate = new TableDelegate(items);
        _tableView.Delegate = tableDelegate;
        // The same delegate backs the data source, so row count and cell content come from one
        // array.
        _tableView.DataSource = new TableDataSource(tableDelegate);
        // Disallowing empty and multiple selection and selecting row 0 keeps one item selected
        // whenever items is non-empty.
        _tableView.AllowsEmptySelection = false;
        _tableView.AllowsMultipleSelection = false;
        _tableView.SelectRow(0, false);

        return new NSScrollView(frame)
        {
            AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable,
            DocumentView = _tableView
        };
    }

    public void SetEnabled(bool enabled)
    {
        _tableView.Enabled = enabled;
        _tableView.AlphaValue = enabled ? 1.0f : 0.3f;
    }

    public void Dispose()
    {
        _tableView.Dispose();
        // Clearing the field means later calls fail with a NullReferenceException instead of
        // touching the disposed native table.
        _tableView = null;
    }
}
