/*
 * A wizard step that collects a server URL, username and password on macOS, verifies them against
 * the server and only then lets the wizard confirm them. ConfigureAsync must run first, because it
 * stores the preferences that ViewWillAppear uses to fill and lock the fields. A test can start
 * from the Test button or from ConfirmAsync; both read the fields on the main thread, run
 * DoTestConnectionAsync and get back a SettingsServer, or null on any failure. The shared
 * cancellation source marks a test in progress, and the Cancel button cancels it. SetUpdateStatus
 * turns each phase of a test into the visible button, label and colour state.
 */
using System;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Logging;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.ServerCommunication.V3;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ManicTime.Client.Tracker.Mac;

namespace ManicTime.Mac.ConfigurationWizard.ServerCredentialsView
{
    /// <summary>
    /// Exposes the class to the Objective-C runtime under this name so the nib and AppKit can
    /// create and find it.
    /// </summary>
    [Register ("ServerCredentialsViewController")]
    public class ServerCredentialsViewController : NSViewController, IServerCredentialsConfigurationView
    {
        readonly ConfigurationService _configurationService;
        readonly TestServerConnection _testServerConnection;
        readonly ErrorService _errorService;
        /// <summary>
        /// Set only by ConfigureAsync; ViewWillAppear and ConfirmAsync read it without a null
        /// check, so the step must be configured before it is shown or confirmed.
        /// </summary>
        CredentialsViewPreferences _preferences;

        /// <summary>
        /// Holds the latest failure that SetUpdateStatus displayed, so the Error button can show
        /// its details later.
        /// </summary>
        Exception _lastException;
        /// <summary>
        /// Non-null while a test is running. It stops a second test from starting and is the source
        /// that the Cancel button cancels.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Created from a native handle; this path and the coder path leave the three service
        /// fields unset.
        /// </summary>
        public ServerCredentialsViewController (nint handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ServerCredentialsViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the "ServerCredentialsView" nib from the main bundle and keeps the services used
        /// for configuring, testing and showing errors.
        /// </summary>
        public ServerCredentialsViewController (ConfigurationService configurationService, TestServerConnection testServerConnection, ErrorService errorService)
            : base("ServerCredentialsView", NSBundle.MainBundle)
        {
            _configurationService = configurationService;
            _testServerConnection = testServerConnection;
            _errorService = errorService;
            Initialize();
        }

        void Initialize()
        {
        }

        /// <summary>
        /// Hides the base property and casts the loaded root view to its concrete type.
        /// </summary>
        public new ServerCredentialsView View
        {
            get { return (ServerCredentialsView) base.View; }
        }
        
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Each appearance starts in the idle state, with only the Test button visible.
            btnTestConnectionCancel.Hidden = true;
            btnErrorDetails.Hidden = true;
            labelConnectionStatus.Hidden = true;

            // Handlers are attached on every appearance and removed in ViewWillDisappear, so
            // showing the step again does not attach them twice.
            btnTestConnection.Activated += BtnTestConnectionOnActivated;
            btnTestConnectionCancel.Activated += BtnTestConnectionCancelOnActivated;
            btnErrorDetails.Activated += BtnErrorDetailsOnActivated;

            labelConnectionStatus.Selectable = false;

            tbServerUrl.StringValue = _preferences.Url;
            tbServerUrl.Enabled = !_preferences.DisableEditServer;
            // Tab order cycles URL, username, password, then back to URL.
            tbServerUrl.NextKeyView = tbServerUsername;

            tbServerUsername.NextKeyView = tbServerPassword;

            tbServerPassword.NextKeyView = tbServerUrl;

            tbServerUsername.StringValue = _preferences.Username;
            tbServerPassword.StringValue = _preferences.Password;
            // A single DisableEditUser flag locks both the username and the password together.
            tbServerUsername.Enabled = tbServerPassword.Enabled = !_preferences.DisableEditUser;
        }

        public override void ViewWillDisappear()
        {
            btnTestConnection.Activated -= BtnTestConnectionOnActivated;
            btnTestConnectionCancel.Activated -= BtnTestConnectionCancelOnActivated;
            btnErrorDetails.Activated -= BtnErrorDetailsOnActivated;

            base.ViewWillDisappear();
        }

        void BtnErrorDetailsOnActivated(object sender, EventArgs e)
        {
            if (_lastException != null)
                _errorService.ShowError(_lastException, false);
        }

        void BtnTestConnectionOnActivated (object sender, EventArgs e)
        {
            // Ignores the click while a test from either the button or ConfirmAsync is already
            // running.
            if (_cancellationTokenSource != null)
                return;

            _cancellationTokenSource = new CancellationTokenSource();
            // The continuation clears the source whatever the outcome, which allows a new test to
            // start. The returned task is not awaited.
            TestConnectionOnUi(_cancellationTokenSource.Token).ContinueWith(c =>
            {
                _cancellationTokenSource = null;
            }).Forget();
        }

        void BtnTestConnectionCancelOnActivated(object sender, EventArgs e)
        {
            // This text is temporary. When the test then ends with an OperationCanceledException,
            // SetUpdateStatus replaces it with "Cancelled".
            labelConnectionStatus.StringValue = "Cancelling...";
            ((NSButton)sender).Hidden = true;
            _cancellationTokenSource?.Cancel();
        }

        public Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // The service returns the updated state, the wizard buttons for this step and the
            // response action together as a tuple.
            var (configurationState, configurationButtons, configurationResponseAction) = _configurationService.ConfigureCredentialsView(state);
            _preferences = configurationState.CredentialsViewPreferences;

            // A skipped step never loads its view, and ConfirmAsync later passes the state through
            // unchanged.
            if (_preferences.Skip)
                return Task.FromResult(ViewConfigurationResult.Skip);

            return Task.FromResult(ViewConfigurationResult.LoadWithConfiguration(configurationButtons, configurationResponseAction));
        }

        public async Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            if (_preferences.Skip)
                return state;

            // A null result means the test failed or was cancelled; it is surfaced as cancellation
            // so the wizard does not advance with unverified credentials. The step's own cancel
            // button cancels this test too.
            using var cancellation = _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // Because of ConfigureAwait(false), the lines after this may run off the main thread.
            var settingsServer = await TestConnectionOnUi(cancellation.Token).ConfigureAwait(false);
            // Cleared before the using scope disposes the linked source, so the Cancel button
            // cannot cancel a source that has been disposed.
            _cancellationTokenSource = null;
            if (settingsServer == null)
                throw new TaskCanceledException(null, null, cancellationToken);

            // The verified SettingsServer from the test is what the service stores, not the raw
            // text the user typed.
            return await _configurationService.ConfirmServerCredentialsViewAsync(state, settingsServer, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// AppKit controls are read on the main thread. InvokeOnMainThread waits for the block to
        /// finish, so the three locals are filled before DoTestConnectionAsync runs.
        /// </summary>
        async Task<SettingsServer> TestConnectionOnUi(CancellationToken cancellationToken)
        {
            string url = null;
            string username = null;
            string password = null;

            InvokeOnMainThread(() =>
            {
                url = tbServerUrl.StringValue;
                username = tbServerUsername.StringValue;
                password = tbServerPassword.StringValue;
            });

            return await DoTestConnectionAsync(url, username, password, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the SettingsServer from TestAsync, or null after logging any exception. The
        /// status is set to connecting on entry and to the result in finally. Example: a blank
        /// password throws ArgumentNullException, which is caught, returns null and shows
        /// "Incorrect credentials".
        /// </summary>
        async Task<SettingsServer> DoTestConnectionAsync(string url, string username, string password, CancellationToken cancellationToken)
        {
            var isConnecting = true;
            Exception exception = null;

            try
            {
                // The lambda reads the captured locals. Since the invoke waits for the main
                // thread, it sees their current values, here connecting with no error.
                InvokeOnMainThread(() => SetUpdateStatus(isConnecting, exception));

                if (String.IsNullOrWhiteSpace(username))
                    throw new ArgumentNullException("Username cannot be empty.");

                if (String.IsNullOrWhiteSpace(password))
                    throw new ArgumentNullException("Password cannot be empty.");

                // Asks the server to meet the minimum version needed for the ServerTagTimeline
                // feature. An older server is reported through ServerVersionNotSupportedException.
                return await _testServerConnection.TestAsync(url, username, password, ServerFeatures.GetMinServerVersionForFeature(ServerFeatures.ServerTagTimeline), cancellationToken).ConfigureAwait(true);
            }
            catch (Exception error)
            {
                ApplicationLog.WriteError(error);
                exception = error;
                return null;
            }
            finally
            {
                isConnecting = false;
                // Runs after both a return and a catch, so the UI always leaves the "Testing
                // connection..." state.
                InvokeOnMainThread(() => SetUpdateStatus(isConnecting, exception));
            }
        }

        /// <summary>
        /// Chooses one of three states: connecting (orange, Cancel shown), failed (red, with the
        /// Error link) or succeeded (green).
        /// </summary>
        void SetUpdateStatus(bool isConnecting, Exception exception)
        {
            this.labelConnectionStatus.Hidden = false;

            if (isConnecting)
            {
                this.btnTestConnectionCancel.Hidden = false;
                this.btnTestConnection.Hidden = true;
                this.btnErrorDetails.Hidden = true;
                this.labelConnectionStatus.StringValue = "Testing connection...";
                this.labelConnectionStatus.TextColor = NSColor.Orange;
            }
            else if (exception != null)
            {
                this._lastException = exception;
                this.btnTestConnectionCancel.Hidden = true;
                this.btnTestConnection.Hidden = false;

                // Cancellation is checked first, so TaskCanceledException, which derives from
                // OperationCanceledException, also shows "Cancelled".
                if (exception is OperationCanceledException)
                    this.labelConnectionStatus.StringValue = "Cancelled";
                else if (exception is ArgumentNullException || exception is ManicTimeAuthenticationException || exception is AuthenticationException)
                    this.labelConnectionStatus.StringValue = "Incorrect credentials";
                else if (exception is ServerVersionNotSupportedException)
                    this.labelConnectionStatus.StringValue = "Responding server is not ManicTime Server or it is an older version of ManicTime Server (v3.2 or older), which no longer works with this client.";
                else
                    this.labelConnectionStatus.StringValue = "Connection failed";

                this.labelConnectionStatus.TextColor = NSColor.Red;

                // Styles the Error button as a red, single-underlined link across the whole title
                // range.
                var stringValue = new NSMutableAttributedString("Error");
                var range = new NSRange(0, stringValue.Length);
                stringValue.AddAttribute(NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt32((int) NSUnderlineStyle.Single), range);
                stringValue.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.Red, range);
                this.btnErrorDetails.AttributedTitle = stringValue; 
                this.btnErrorDetails.Hidden = false;
            }
            else
            {
                this.btnTestConnectionCancel.Hidden = true;
                this.btnTestConnection.Hidden = false;
                this.btnErrorDetails.Hidden = true;
                this.labelConnectionStatus.StringValue = "Connection successful";
                this.labelConnectionStatus.TextColor = NSColor.Green;
            }
        }

        /// <summary>
        /// Outlets are connected from the nib when it loads.
        /// </summary>
        [Outlet]
        NSButton btnErrorDetails { get; set; }

        [Outlet]
        NSButton btnTestConnection { get; set; }

        [Outlet]
        NSButton btnTestConnectionCancel { get; set; }

        [Outlet]
        NSTextField labelConnectionStatus { get; set; }

        [Outlet]
        NSSecureTextField tbServerPassword { get; set; }

        [Outlet]
        NSTextField tbServerUrl { get; set; }

        [Outlet]
        NSTextField tbServerUsername { get; set; }

        /// <summary>
        /// Disposes each outlet that is still set and clears its reference, releasing the native
        /// controls.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnErrorDetails != null)
            {
                btnErrorDetails.Dispose();
                btnErrorDetails = null;
            }

            if (btnTestConnection != null)
            {
                btnTestConnection.Dispose();
                btnTestConnection = null;
            }

            if (btnTestConnectionCancel != null)
            {
                btnTestConnectionCancel.Dispose();
                btnTestConnectionCancel = null;
            }

            if (labelConnectionStatus != null)
            {
                labelConnectionStatus.Dispose();
                labelConnectionStatus = null;
            }

            if (tbServerPassword != null)
            {
                tbServerPassword.Dispose();
                tbServerPassword = null;
            }

            if (tbServerUrl != null)
            {
                tbServerUrl.Dispose();
                tbServerUrl = null;
            }

            if (tbServerUsername != null)
            {
                tbServerUsername.Dispose();
                tbServerUsername = null;
            }
        }
    }
}
