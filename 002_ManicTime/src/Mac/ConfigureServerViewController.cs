/*
 * Controller for a popup view that offers server configuration. Before a click arrives, the caller
 * builds it with the wizard window controller and then calls Initialize with a close callback. On
 * click it opens the configuration wizard in server mode and then closes the popup through that
 * callback.
 */
using System;
using Foundation;
using ObjCRuntime;
using AppKit;
using CoreGraphics;

namespace ManicTime.Mac
{
    [Register(nameof(ConfigureServerViewController))]
    public class ConfigureServerViewController : NSViewController
    {
        private readonly ManicTime.Mac.ConfigurationWizard.ConfigurationWizardWindowController
            _configurationWizardWindowController;

        private Action<NSObject> _closePopupWindow;

        public ConfigureServerViewController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public ConfigureServerViewController(NSCoder coder) : base (coder)
        {
        }

        /// <summary>
        /// Loads its interface from the main bundle using the ConfigureServerView name, and keeps
        /// the wizard controller that the click handler uses.
        /// </summary>
        public ConfigureServerViewController(ManicTime.Mac.ConfigurationWizard.ConfigurationWizardWindowController configurationWizardWindowController) : base (nameof(ConfigureServerView), NSBundle.MainBundle)
        {
            _configurationWizardWindowController = configurationWizardWindowController;
        }

        /// <summary>
        /// Must run before the configure click is handled, because the click handler invokes this
        /// callback without a null check.
        /// </summary>
        public void Initialize(Action<NSObject> closePopupWindow)
        {
            _closePopupWindow = closePopupWindow;
        }

        /// <summary>
        /// Hides the base View so callers get the typed ConfigureServerView through a cast.
        /// </summary>
        public new ConfigureServerView View => (ConfigureServerView) base.View;

        #region Actions

        [Action("OnConfigureServerClick:")]
        void OnConfigureServerClick(NSObject sender)
        {
            // Opens the wizard for server configuration, with no open reason and a no-license
            // status, passing the clicked control along.
            _configurationWizardWindowController.ShowWindow(ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState.ConfigurationMode.ServerConfiguration,
                ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState.ConfigurationOpenReason.None,
                ManicTime.Client.Licensing.LicenseStatus.NoLicense,
                sender);

            // The popup closes only after the wizard has been asked to show.
            _closePopupWindow(sender);
        }

        #endregion

        void ReleaseDesignerOutlets()
        {
        }
    }
}
