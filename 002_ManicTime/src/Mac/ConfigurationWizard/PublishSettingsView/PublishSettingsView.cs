using System;
using AppKit;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.PublishSettingsView
{
    /// <summary>
    /// Registered under its class name so a XIB that names PublishSettingsView can instantiate this
    /// managed type.
    /// </summary>
    [Register(nameof(PublishSettingsView))]
    public class PublishSettingsView : NSView, IConfigurationWizardView
    {
        #region Constructors

        // Called when created from unmanaged code
        public PublishSettingsView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public PublishSettingsView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        private void Initialize()
        {
        }

        #endregion
    }
}
