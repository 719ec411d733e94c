using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView
{
    [Register("DeviceSelectionViewController")]
    partial class DeviceSelectionViewController
    {
        [Outlet]
        AppKit.NSView deviceListContentView { get; set; }

        [Outlet]
        AppKit.NSTextField labelTagMergeExistingDevice { get; set; }

        [Outlet]
        AppKit.NSTextField labelTagMergeNewDevice { get; set; }

        [Outlet]
        AppKit.NSButton rbPublishAsExistingDevice { get; set; }

        [Outlet]
        AppKit.NSButton rbPublishAsNewDevice { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (deviceListContentView != null)
            {
                deviceListContentView.Dispose();
                deviceListContentView = null;
            }

            if (rbPublishAsExistingDevice != null)
            {
                rbPublishAsExistingDevice.Dispose();
                rbPublishAsExistingDevice = null;
            }

            if (rbPublishAsNewDevice != null)
            {
                rbPublishAsNewDevice.Dispose();
                rbPublishAsNewDevice = null;
            }

            if (labelTagMergeNewDevice != null)
            {
                labelTagMergeNewDevice.Dispose();
                labelTagMergeNewDevice = null;
            }

            if (labelTagMergeExistingDevice != null)
            {
                labelTagMergeExistingDevice.Dispose();
                labelTagMergeExistingDevice = null;
            }
        }
    }
}
