/*
 * Declares the native-backed view class registered with the Objective-C runtime as
 * FinishConfigurationView, marked as a configuration wizard view.
 */
using System;
using System.CodeDom.Compiler;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace ManicTime.Mac.ConfigurationWizard.FinishConfigurationView;

[Register ("FinishConfigurationView")]
public class FinishConfigurationView : NSView, IConfigurationWizardView
{
    public FinishConfigurationView (IntPtr handle) : base (handle)
    {
        Initialize ();
    }

    [Export ("initWithCoder:")]
    public FinishConfigurationView (NSCoder coder) : base (coder)
    {
        Initialize ();
    }

    /// <summary>
    /// Called from both constructors, so handle-created and nib-decoded instances share one setup
    /// path.
    /// </summary>
    void Initialize ()
    {
    }
}
