/*
 * Drives an About window that shows the executing assembly's file version and details of the value
 * returned by _lr.Get(), and lets the user open the configuration wizard in license mode. The
 * four-argument constructor subscribes to license-change events, and each event is posted to the
 * stored SynchronizationContext, so RefreshLicense always touches the outlets in that context.
 * AwakeFromNib runs after the nib has connected the outlets, fills them once, and hooks window
 * close to end the subscription and release the window and controller.
 */
using AppKit;
using Oblatix.ManicTime.Shared;
using Foundation;
using ConfigurationState = ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.Licensing.Cloud;
using ManicTime.Client.Licensing;
using ManicTime.Mac.ConfigurationWizard;
using System.Threading;
using System;
using System.Reflection;
using System.Diagnostics;

namespace ManicTime.Mac
{
    [Register("AboutViewController")]
    internal class AboutViewController : NSWindowController
    {
        readonly SynchronizationContext _synchronizationContext;
        readonly ILR _lr;
        readonly ConfigurationWizardWindowController _configurationWizardWindowController;
        /// <summary>
        /// Held so the WillClose handler can end the subscription along with the window.
        /// </summary>
        private IDisposable _licenseChangedEventSubscription;

        /// <summary>
        /// These two constructors set no fields, so only the four-argument constructor wires up
        /// license events and the wizard.
        /// </summary>
        public AboutViewController(IntPtr handle) : base(handle) { }
        [Export("initWithCoder:")]
        public AboutViewController(NSCoder coder) : base(coder) { }
        /// <summary>
        /// base("AboutView") loads the window from the nib named AboutView.
        /// </summary>
        public AboutViewController(SynchronizationContext synchronizationContext,
                                   ILR lr,
                                   ConfigurationWizardWindowController configurationWizardWindowController,
                                   IObservable<LicenseChangedEvent> licenseChangedEvents) : base("AboutView")
        {
            _synchronizationContext = synchronizationContext;
            _lr = lr;
            _configurationWizardWindowController = configurationWizardWindowController;
            // The subscription starts before the nib is awake, so an early event only queues a
            // refresh through Post rather than touching outlets directly.
            _licenseChangedEventSubscription = licenseChangedEvents.Subscribe(OnLicenseChangedEvent);
        }

        public void OnLicenseChangedEvent(LicenseChangedEvent _)
        {
            // Post queues the refresh asynchronously and passes null state, which the lambda
            // ignores.
            _synchronizationContext.Post(_ => { RefreshLicense(); }, null);
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // Outlets are first usable here, so the initial fill cannot happen in the constructor.
            RefreshLicense();
            VersionInfo.StringValue = GetAssemblyVersion();
            // On close the subscription ends first so no new refreshes are queued, then the window
            // is hidden and both window and controller are disposed.
            Window.WillClose += delegate
            {
                _licenseChangedEventSubscription.Dispose();
                Window.OrderOut(this);
                Window.Dispose();
                Dispose();
            };
        }

        /// <summary>
        /// Hides the base Window with a typed view; the cast throws InvalidCastException if the
        /// nib's window is not an AboutView.
        /// </summary>
        public new AboutView Window
        {
            get { return (AboutView)base.Window; }
        }

        string GetAssemblyVersion()
        {
            // FileVersion is read from the assembly file's version resource and is null when that
            // resource has none.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        void RefreshLicense()
        {
            // A null license makes the switch value null, which falls to the default case.
            var license = _lr.Get();
            // Row one is re-shown on every refresh because the default case hides it; each case
            // then sets row two itself.
            lblLicense1_1.Hidden = License1_2.Hidden = false;
            switch (license?.LicenseType)
            {
                case LicenseType.Trial:
                    LicenseName.StringValue = "Trial";
                    lblLicense1_1.StringValue = "Upgrade expiration date";
                    // For example, a TrialDaysLeft of 5 gives the text "5 days left".
                    License1_2.StringValue = license.TrialDaysLeft + " days left";
                    lblLicense2_1.Hidden = License2_2.Hidden = true;
                    break;
                case LicenseType.SubscriptionCloud:
                    LicenseName.StringValue = "Cloud subscription";
                    lblLicense1_1.StringValue = "Username";
                    // The username shown is the Email read from the license data.
                    License1_2.StringValue = CloudLicenseWebTokenReader.Read(license.LicenseData).Email;

                    lblLicense2_1.Hidden = License2_2.Hidden = false;
                    lblLicense2_1.StringValue = "Subscription renews on";
                    // Formats as day number, full month name, comma, four-digit year; a null date
                    // leaves the field's text null.
                    License2_2.StringValue = license.FreeUpgradeExpirationDate?.ToString("d MMMM, yyyy");
                    break;
                case LicenseType.SubscriptionFixed:
                    LicenseName.StringValue = license.Name;
                    lblLicense1_1.StringValue = "Upgrade expiration date";
                    License1_2.StringValue = license.FreeUpgradeExpirationDate?.ToString("d MMMM, yyyy");
                    lblLicense2_1.Hidden = License2_2.Hidden = true;
                    break;
                default:
                    LicenseName.StringValue = "No license";
                    lblLicense1_1.Hidden = License1_2.Hidden = true;
                    lblLicense2_1.Hidden = License2_2.Hidden = true;
                    break;
            }
        }

        [Outlet]
        private AppKit.NSTextField lblLicense1_1 { get; set; }

        [Outlet]
        private AppKit.NSTextField lblLicense2_1 { get; set; }

        [Outlet]
        private AppKit.NSTextField License1_2 { get; set; }

        [Outlet]
        private AppKit.NSTextField License2_2 { get; set; }

        [Outlet]
        private AppKit.NSTextField LicenseName { get; set; }

        [Outlet]
        private AppKit.NSTextField VersionInfo { get; set; }

        [Action("OnChangeLicense:")]
        void OnChangeLicense(NSObject sender)
        {
            // Always opens the wizard as a manual license configuration with status TrialExpired,
            // whatever the current license is.
            _configurationWizardWindowController.ShowWindow(ConfigurationState.ConfigurationMode.License, ConfigurationState.ConfigurationOpenReason.Manual, LicenseStatus.TrialExpired, sender);
        }

        /// <summary>
        /// Disposes each connected text field and sets it to null, skipping any that are already
        /// null.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (lblLicense1_1 != null)
            {
                lblLicense1_1.Dispose();
                lblLicense1_1 = null;
            }

            if (License1_2 != null)
            {
                License1_2.Dispose();
                License1_2 = null;
            }

            if (lblLicense2_1 != null)
            {
                lblLicense2_1.Dispose();
                lblLicense2_1 = null;
            }

            if (License2_2 != null)
            {
                License2_2.Dispose();
                License2_2 = null;
            }

            if (LicenseName != null)
            {
                LicenseName.Dispose();
                LicenseName = null;
            }

            if (VersionInfo != null)
            {
                VersionInfo.Dispose();
                VersionInfo = null;
            }
        }
    }
}
