/*
 * Runs the wizard step where the user publishes this machine either as a new device or as one
 * existing device picked from a table of environments. ConfigureAsync gets the step's preferences
 * from the ConfigurationService and stores them in _preferences, so it must run before the view
 * appears: ViewWillAppear and ConfirmAsync both read that field. Either async method can show a
 * Yes/No box on the main thread and block its own thread on a ManualResetEventSlim until the box
 * is answered. On Yes it calls the service again with the acknowledgement set, and on No it ends
 * the step with TaskCanceledException.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Oblatix.ManicTime.Shared.TimeProviders;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ObjCRuntime;

namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView
{
    public partial class DeviceSelectionViewController : NSViewController, IDeviceSelectionConfigurationView
    {
        /// <summary>
        /// Parent window for the confirm boxes; only the constructor that loads the XIB sets it, so
        /// it is null after the other two constructors.
        /// </summary>
        private readonly NSWindow _ownerWindow;
        private readonly ConfigurationService _configurationService;
        /// <summary>
        /// Set by ConfigureAsync and dereferenced by ViewWillAppear and ConfirmAsync without a null
        /// check.
        /// </summary>
        private DeviceSelectionViewPreferences _preferences;
        /// <summary>
        /// Becomes true when the user answers Yes to the already-published prompt, is passed to the
        /// service on the next ConfigureAsync call, and is then cleared.
        /// </summary>
        private bool _acknowledgeTakeoverPrompt;
        /// <summary>
        /// True only after Yes in the takeover box shown during ConfirmAsync.
        /// </summary>
        private bool _acknowledgeTakeoverOnConfirmPrompt;
        /// <summary>
        /// Replaced on each appearance; the radio handlers and ConfirmAsync always use the latest
        /// table.
        /// </summary>
        private TableSetup _tableSetup;

        #region Constructors

        // Called when created from unmanaged code
        public DeviceSelectionViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public DeviceSelectionViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // One preference controls both warning labels.
            labelTagMergeExistingDevice.Hidden = labelTagMergeNewDevice.Hidden = !_preferences.ShowTagMergeWarning;
            // In AppKit, radio buttons that share a superview and an action form one group, so
            // selecting one clears the other.
            var action = new Selector("rbg");
            rbPublishAsNewDevice.Action = action;
            // Removing first keeps one subscription per button, even though this runs on every
            // appearance.
            rbPublishAsNewDevice.Activated -= RbPublishAsNewDeviceOnActivated;
            rbPublishAsNewDevice.Activated += RbPublishAsNewDeviceOnActivated;
            rbPublishAsExistingDevice.Action = action;
            rbPublishAsExistingDevice.Activated -= RbPublishAsExistingDeviceOnActivated;
            rbPublishAsExistingDevice.Activated += RbPublishAsExistingDeviceOnActivated;

            // Each environment becomes one row holding its id, display name and formatted last
            // update time.
            var environments = _preferences.Environments.Select(environment => new TableViewItem(environment.EnvironmentId, environment.DisplayName, FormatLastUpdateTime(environment.LastUpdateTime))).ToArray();

            var bounds = deviceListContentView.Bounds;
            // Each appearance builds a new table in place of the one before; the Activated
            // handlers above are added once.
            foreach (var view in deviceListContentView.Subviews) view.RemoveFromSuperview();
            _tableSetup = new TableSetup();
            var tableView = _tableSetup.SetupTableView(bounds, environments);
            deviceListContentView.AddSubview(tableView);
            // Each appearance starts on "new device" with the table disabled, the same state the
            // new-device handler sets.
            rbPublishAsNewDevice.State = NSCellStateValue.On;
            _tableSetup.SetEnabled(false);
        }

        void RbPublishAsNewDeviceOnActivated(object sender, EventArgs e)
        {
            // The table can be used only while "existing device" is selected.
            _tableSetup.SetEnabled(false);
        }

        void RbPublishAsExistingDeviceOnActivated(object sender, EventArgs e)
        {
            _tableSetup.SetEnabled(true);
        }

        // Call to load from the XIB/NIB file
        public DeviceSelectionViewController(NSWindow ownerWindow, ConfigurationService configurationService) : base("DeviceSelectionView", NSBundle.MainBundle)
        {
            _ownerWindow = ownerWindow;
            _configurationService = configurationService;
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

        public new DeviceSelectionView View { get { return (DeviceSelectionView)base.View; } }

        public async Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // The flag is true only on the recursive call that follows a Yes answer.
            var (preferences, buttons, responseAction) = await _configurationService.ConfigureDeviceSelectionViewAsync(_acknowledgeTakeoverPrompt, state, cancellationToken).ConfigureAwait(false);
            _preferences = preferences.DeviceSelectionViewPreferences;
            // Clears the flag so an acknowledgement applies to one service call only.
            _acknowledgeTakeoverPrompt = false;
            if (_preferences.ShowPrompt is { } prompt)
            {
                string errorMessage;
                switch (prompt)
                {
                    case DeviceSelectionDialogPrompt.ServerKnowsThisDevice:
                    // This relational pattern sends every prompt value ordered below
                    // DeviceAlreadyPublished down the same path as ServerKnowsThisDevice.
                    case < DeviceSelectionDialogPrompt.DeviceAlreadyPublished:
                        errorMessage = "Server already knows this device. Please go to server, Administration, Connected devices and delete it. Then try again.";
                        InvokeOnMainThread(() => { WindowHelper.ShowMessageBox("Select device", errorMessage); });
                        // The step cannot go on, so it ends by cancellation once the message has
                        // been shown.
                        throw new TaskCanceledException(errorMessage, null, cancellationToken);
                    case DeviceSelectionDialogPrompt.DeviceAlreadyPublished:
                        errorMessage = "This device is already published on the server.\nIf you continue, all data from the device on the server will replace the data on this machine. Would you like to continue?";
                        // Keeps this thread waiting until the confirm box's callback runs.
                        var mre = new ManualResetEventSlim(false);
                        Action<int> onResult = result =>
                                               {
                                                   // A result of 0 means the first button, "Yes".
                                                   if (result == 0)
                                                   {
                                                       _acknowledgeTakeoverPrompt = true;
                                                   }

                                                   mre.Set();
                                               };
                        BeginInvokeOnMainThread(() =>
                                                {
                                                    WindowHelper.ShowConfirmBox(_ownerWindow, "Select device", errorMessage, onResult, "Yes", "No");
                                                });
                        // If the token is cancelled before the user answers, Wait throws
                        // OperationCanceledException.
                        mre.Wait(cancellationToken);
                        if (!_acknowledgeTakeoverPrompt)
                        {
                            throw new TaskCanceledException(errorMessage, null, cancellationToken);
                        }

                        // Asks the service again, this time with the acknowledgement true; its
                        // reply may lead to another prompt, which is handled the same way.
                        return await ConfigureAsync(state, cancellationToken).ConfigureAwait(false);
                    default:
                        // Covers prompt values above DeviceAlreadyPublished that no case handles.
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Skip is only checked when the service asked for no prompt.
            if (_preferences.Skip) return ViewConfigurationResult.Skip;

            return ViewConfigurationResult.LoadWithConfiguration(buttons, responseAction);
        }

        public async Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // Off the main thread: the takeover prompt below waits there for the user's answer.
            await Task.CompletedTask.ConfigureAwait(ConfigureAwaitOptions.ForceYielding);
            bool GetPublishAsNewDevice()
            {
                bool publishAsNewDevice = false;
                // Reads the control on the main thread and waits for the answer, so the captured
                // local is set before it is returned.
                InvokeOnMainThread(() => { publishAsNewDevice = rbPublishAsNewDevice.State == NSCellStateValue.On; });
                return publishAsNewDevice;
            }

            TableViewItem GetSelectedDevice()
            {
                TableViewItem selectedItem = null;
                InvokeOnMainThread(() => { selectedItem = _tableSetup.SelectedItem; });
                return selectedItem;
            }

            // When Skip is set, the short-circuit means the radio button is never read, and a null
            // device stands for publishing as a new device.
            var device = _preferences.Skip || GetPublishAsNewDevice() ? null : GetSelectedDevice();

            var environmentId = device?.EnvironmentId;
            // Each confirm starts unacknowledged, so a takeover is confirmed for the device chosen
            // now, not for one the user agreed to earlier.
            _acknowledgeTakeoverOnConfirmPrompt = false;
            // The first call passes no acknowledgement; the returned preferences say whether a
            // takeover has to be confirmed.
            var changedState = _configurationService.ConfirmDeviceSelectionView(state, _acknowledgeTakeoverOnConfirmPrompt, environmentId, _preferences);
            var showTakeoverPromptOnConfirm = changedState.DeviceSelectionViewPreferences.ShowTakeoverPromptOnConfirm;
            if (showTakeoverPromptOnConfirm)
            {
                // If no device was chosen, the null DeviceDisplay is joined in as empty text.
                var promptMessage = "Your tracked data will be deleted and replaced with the data from the selected device \"" +
                                    device?.DeviceDisplay +
                                    "\".\nThe selected device will no longer be able to send data to the server, " +
                                    "so use this option only if selected device will no longer be active.";

                var mre = new ManualResetEventSlim(false);
                // Result 0 is "Yes".
                Action<int> onResult = result =>
                                       {
                                           if (result == 0)
                                           {
                                               _acknowledgeTakeoverOnConfirmPrompt = true;
                                           }

                                           mre.Set();
                                       };
                BeginInvokeOnMainThread(() =>
                                        {
                                            WindowHelper.ShowConfirmBox(_ownerWindow, "Are you sure you want to continue?", promptMessage, onResult, "Yes", "No");
                                        });
                // If the token is cancelled before the user answers, Wait throws
                // OperationCanceledException.
                mre.Wait(cancellationToken);
                if (!_acknowledgeTakeoverOnConfirmPrompt)
                {
                    throw new TaskCanceledException(promptMessage, null, cancellationToken);
                }

                // Repeats the call with the incoming state rather than changedState, now with the
                // acknowledgement set to true.
                return _configurationService.ConfirmDeviceSelectionView(state, true, environmentId, _preferences);
            }

            // No takeover needed, so the first call's result is final.
            return changedState;
        }

        static string FormatLastUpdateTime(DateTimeOffset time)
        {
            // The "f" standard format is the current culture's long date followed by its short
            // time.
            return $"{time.ToClockLocalTime():f}";
        }
    }
}
