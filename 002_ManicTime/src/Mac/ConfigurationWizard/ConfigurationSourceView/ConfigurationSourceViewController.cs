/*
 * Shows the macOS wizard page where the user chooses a cloud, server or local configuration
 * source. ConfigureAsync runs first. It takes new state, view preferences, buttons and an action
 * from ConfigurationService, or it stores a predetermined source and skips the page.
 * ViewWillAppear reads those preferences to set the texts and enabled options, and it attaches
 * button handlers that ViewWillDisappear detaches. Picking an option stores the source and clicks
 * the wizard's Next button through the callback from SetInvokeCommands. ConfirmAsync then passes
 * the stored source back to the service.
 */
using AppKit;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using CoreGraphics;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using System;
using System.Threading;
using System.Threading.Tasks;
using static ManicTime.Client.ConfigurationWizard.ConfigurationSourceView.ConfigurationSourceViewPreferences;

namespace ManicTime.Mac.ConfigurationWizard.ConfigurationSourceView
{
    [Register("ConfigurationSourceViewController")]
    public class ConfigurationSourceViewController
        : NSViewController, IConfigurationSourceConfigurationView, IConfigurationViewCommandInvoker
    {
        /// <summary>
        /// Height in points that SetWarning adds to the view for the warning banner.
        /// </summary>
        private const int WarningHeight = 45;

        [Outlet]
        private NSButton btnCloudOption { get; set; }

        [Outlet]
        private NSButton btnLocalOption { get; set; }

        [Outlet]
        private NSButton btnServerOption { get; set; }

        [Outlet]
        private NSTextField lblDescription { get; set; }

        [Outlet]
        private NSTextField lblTitle { get; set; }

        /// <summary>
        /// Assigned only by the constructor that takes a ConfigurationService; the two designer
        /// constructors leave it null.
        /// </summary>
        private readonly ConfigurationService _configurationService;

        /// <summary>
        /// Stays null until an option is clicked or the skip path sets it; ConfirmAsync needs a
        /// value here.
        /// </summary>
        private ConfigurationSource? _configurationSource;

        /// <summary>
        /// Assigned in ConfigureAsync and read in ViewWillAppear, so ConfigureAsync must run before
        /// the view appears.
        /// </summary>
        private ConfigurationSourceViewPreferences _preferences;

        /// <summary>
        /// Wizard callback that receives an action and runs it on the Next button.
        /// </summary>
        private Action<Action<NSButton>> _invokeNextCommand;

        public ConfigurationSourceViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ConfigurationSourceViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public ConfigurationSourceViewController(
            ConfigurationService configurationService
        ) : base(
            "ConfigurationSourceView", NSBundle.MainBundle
        )
        {
            _configurationService = configurationService;
            Initialize();
        }

        /// <summary>
        /// Hides the base View with a cast so SetWarning can work on the typed content view.
        /// </summary>
        public new ConfigurationSourceView View => (ConfigurationSourceView)base.View;

        private void Initialize()
        {
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Only Initial and TrialLicenseExpired get their own title; any other context, such as
            // ApproachingTrialsEnd, gets the generic one.
            var (title, description) = _preferences.Context switch
            {
                ConfigurationSourceContext.Initial => (
                    "Let's get started",
                    "To start using ManicTime, please choose one of the following options:"
                ),
                ConfigurationSourceContext.TrialLicenseExpired => (
                    "Trial has ended",
                    "To continue using ManicTime, please choose one of the following options:"
                ),
                _ => (
                    "Choose how to use ManicTime",
                    "To continue using ManicTime, please choose one of the following options:"
                ),
            };

            lblTitle.StringValue = title;
            lblTitle.Font = NSFont.LabelFontOfSize(16);
            lblDescription.StringValue = description;

            // Each button is enabled exactly when its matching Disable flag is false.
            btnCloudOption.Enabled = !_preferences.DisableCloudSourceOption;
            btnServerOption.Enabled = !_preferences.DisableServerSourceOption;
            btnLocalOption.Enabled = !_preferences.DisableLocalSourceOption;

            // Subscribing here and unsubscribing in ViewWillDisappear stops handlers from piling
            // up when the page is shown again.
            btnCloudOption.Activated += BtnCloudOptionOnActivated;
            btnLocalOption.Activated += BtnLocalOptionOnActivated;
            btnServerOption.Activated += BtnServerOptionOnActivated;
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            btnCloudOption.Activated -= BtnCloudOptionOnActivated;
            btnLocalOption.Activated -= BtnLocalOptionOnActivated;
            btnServerOption.Activated -= BtnServerOptionOnActivated;
        }

        private void BtnCloudOptionOnActivated(object sender, EventArgs e)
        {
            OnSetConfigurationSource(ConfigurationSource.Cloud);
        }

        private void BtnLocalOptionOnActivated(object sender, EventArgs e)
        {
            OnSetConfigurationSource(ConfigurationSource.Local);
        }

        private void BtnServerOptionOnActivated(object sender, EventArgs e)
        {
            OnSetConfigurationSource(ConfigurationSource.Server);
        }

        /// <summary>
        /// One click on an option both records the choice and advances the wizard. If no Next
        /// callback was set, the choice is still recorded.
        /// </summary>
        private void OnSetConfigurationSource(ConfigurationSource configurationSource)
        {
            _configurationSource = configurationSource;
            // The callback receives the Next button. It is enabled even if the wizard had disabled
            // it and then clicked programmatically, which leads to ConfirmAsync.
            _invokeNextCommand?.Invoke(
                button =>
                {
                    button.Enabled = true; // Must be enabled for PerformClick to work
                    button.PerformClick(this);
                }
            );
        }

        public Task<ViewConfigurationResult> ConfigureAsync(
            ConfigurationState state, CancellationToken cancellationToken
        )
        {
            var (newConfigurationState, buttons, action) = _configurationService.ConfigureConfigurationSourceView(state);
            _preferences = newConfigurationState.ConfigurationSourceViewPreferences;
            // On skip, no UI is touched and the predetermined source becomes the one ConfirmAsync
            // sends.
            if (_preferences.Skip)
            {
                _configurationSource = _preferences.PredeterminedConfigurationSource;
                return Task.FromResult(ViewConfigurationResult.Skip);
            }

            // The banner change goes through the main thread because ConfigureAsync is
            // asynchronous. Passing null adds no banner.
            InvokeOnMainThread(() => SetWarning(_preferences.Context == ConfigurationSourceContext.ApproachingTrialsEnd ? "Your trial license will soon expire!" : null));

            return Task.FromResult(
                ViewConfigurationResult.LoadWithConfiguration(buttons, action)
            );
        }

        public Task<ConfigurationState> ConfirmAsync(
            ConfigurationState state, CancellationToken cancellationToken
        )
        {
            // The null-forgiving Value throws InvalidOperationException if no source was ever
            // chosen or predetermined.
            return Task.FromResult(_configurationService.ConfirmConfigurationSourceView(state, _configurationSource!.Value));
        }

        /// <summary>
        /// Only the Next callback is kept; the other arguments are ignored.
        /// </summary>
        public void SetInvokeCommands(Action<bool> setIsRefreshing, ref EventHandler onTaskCancel, Action<Action<NSButton>> invokeNextCommand, Action<Action<NSButton>> invokeCancelCommand)
        {
            _invokeNextCommand = invokeNextCommand;
        }

        public bool OverridesNextCommand => true;

        /// <summary>
        /// For example, with a view 300 high, the banner is placed at y = 300 with height 45 and
        /// the frame grows to 345. With AppKit's bottom-left origin, that puts the banner above the
        /// existing content. Autoresizing is turned off so existing subviews aren't stretched by
        /// the growth. Each non-null call adds another banner.
        /// </summary>
        private void SetWarning(string? message)
        {
            if (message == null)
            {
                return;
            }

            var contentView = View;
            var originalHeight = contentView.Frame.Height;
            contentView.AutoresizesSubviews = false;

            var banner = new WarningBannerView(new CGRect(0, originalHeight, contentView.Frame.Width, WarningHeight))
            {
                Text = message,
            };
            contentView.AddSubview(banner);

            contentView.SetFrameSize(
                new CGSize(contentView.Frame.Width, originalHeight + WarningHeight)
            );
        }

        /// <summary>
        /// Disposes each designer outlet and nulls it; the null checks make a second call do
        /// nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }

            if (lblDescription != null)
            {
                lblDescription.Dispose();
                lblDescription = null;
            }

            if (btnCloudOption != null)
            {
                btnCloudOption.Dispose();
                btnCloudOption = null;
            }

            if (btnLocalOption != null)
            {
                btnLocalOption.Dispose();
                btnLocalOption = null;
            }

            if (btnServerOption != null)
            {
                btnServerOption.Dispose();
                btnServerOption = null;
            }
        }
    }
}
