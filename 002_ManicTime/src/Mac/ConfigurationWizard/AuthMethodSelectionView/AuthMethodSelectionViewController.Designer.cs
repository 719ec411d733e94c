using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.AuthMethodSelectionView;

public partial class AuthMethodSelectionViewController
{
    [Outlet]
    private AppKit.NSButton btnErrorDetails { get; set; }

    [Outlet]
    private AppKit.NSButton btnWebSignIn { get; set; }
    
    [Outlet]
    private AppKit.NSTextField labelStatus { get; set; }
    
    private void ReleaseDesignerOutlets()
    {
        if (btnErrorDetails != null)
        {
            btnErrorDetails.Dispose();
            btnErrorDetails = null;
        }

        if (btnWebSignIn != null)
        {
            btnWebSignIn.Dispose();
            btnWebSignIn = null;
        }
        
        if (labelStatus != null)
        {
            labelStatus.Dispose();
            labelStatus = null;
        }
    }
}
