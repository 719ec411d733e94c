namespace ManicTime.Mac.ConfigurationWizard.PublishSettingsView;

[Register("PublishSettingsViewController")]
partial class PublishSettingsViewController
{
    [Outlet]
    AppKit.NSButton btnConfigureConnection { get; set; }

    [Outlet]
    AppKit.NSView contentViewTimelines { get; set; }

    void ReleaseDesignerOutlets()
    {
        if (contentViewTimelines != null)
        {
            contentViewTimelines.Dispose();
            contentViewTimelines = null;
        }

        if (btnConfigureConnection != null)
        {
            btnConfigureConnection.Dispose();
            btnConfigureConnection = null;
        }
    }
}
