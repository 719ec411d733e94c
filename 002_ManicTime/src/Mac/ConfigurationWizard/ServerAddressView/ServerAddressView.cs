using System;
using AppKit;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.ServerAddressView
{
    /// <summary>
    /// Registered under its class name so a XIB that names ServerAddressView can instantiate this
    /// managed type.
    /// </summary>
    [Register(nameof(ServerAddressView))]
    public class ServerAddressView : NSView, IConfigurationWizardView
    {
        #region Constructors

        // Called when created from unmanaged code
        public ServerAddressView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ServerAddressView(NSCoder coder) : base(coder)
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
