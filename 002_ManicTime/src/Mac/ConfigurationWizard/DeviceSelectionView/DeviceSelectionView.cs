/*
 * Declares the native-backed view class registered with the Objective-C runtime as
 * DeviceSelectionView, marked as a configuration wizard view.
 */
using System;
using System.CodeDom.Compiler;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView;

[Register ("DeviceSelectionView")]
public class DeviceSelectionView : NSView, IConfigurationWizardView
{
    public DeviceSelectionView (IntPtr handle) : base (handle)
    {
        Initialize ();
    }

    [Export ("initWithCoder:")]
    public DeviceSelectionView (NSCoder coder) : base (coder)
    {
        Initialize ();
    }

    /// <summary>
    /// Both constructors call this, so handle-created and nib-decoded instances get the same setup.
    /// </summary>
    void Initialize ()
    {
    }
}
