/*
 * Defines an AppKit view registered with the Objective-C runtime; both of its native construction
 * paths run one shared setup method.
 */
using System;
using Foundation;
using AppKit;
using ObjCRuntime;

namespace ManicTime.Mac.ConfigurationWizard.LocalLicenseView
{
    [Register ("LocalLicenseView")]
    public class LocalLicenseView:NSView, IConfigurationWizardView
    {
        public LocalLicenseView(nint handle) : base(handle)
        {
            Initialize ();
        }
        
        /// <summary>
        /// Exported as initWithCoder: so the view can be created when it is unarchived from an
        /// interface file.
        /// </summary>
        [Export("initWithCoder:")]
        public LocalLicenseView(NSCoder coder) : base(coder)
        {
            Initialize ();
        }
       
        private void Initialize()
        {
        }
    }
}
