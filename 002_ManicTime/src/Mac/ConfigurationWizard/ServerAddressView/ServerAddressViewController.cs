using System;
using System.Threading.Tasks;
using AppKit;
using Oblatix.ManicTime.Shared.Logging;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.ServerAddressView;
using ManicTime.Client.ServerCommunication.V3;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ManicTime.Client.Tracker.Mac;
using System.Threading;

namespace ManicTime.Mac.ConfigurationWizard.ServerAddressView
{
    [Register(nameof(ServerAddressViewController))]
    public class ServerAddressViewController : NSViewController, IServerAddressConfigurationView
    {
        private readonly ConfigurationService _configurationService;
        private readonly ConfigurationStatusPresenter _statusPresenter;
        /// <summary>
        /// Stays null until ConfigureAsync sets it, yet ViewWillAppear and ConfirmAsync both read
        /// it without a check.
        /// </summary>
        private ServerAddressViewPreferences _preferences;

        #region Constructors

        // Called when created from unmanaged code
        public ServerAddressViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ServerAddressViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public ServerAddressViewController(
            ConfigurationService configurationService,
            ErrorService errorService)
            : base(nameof(ServerAddressView), NSBundle.MainBundle)
        {
            _configurationService = configurationService;
            // Only this constructor creates the presenter and sets the service; the handle and
            // coder constructors leave both null.
            _statusPresenter = new ConfigurationStatusPresenter(errorService);
            Initialize();
        }

        // Shared initialization code
        private void Initialize()
        {
        }

        #endregion

        #region Properties

        public new ServerAddressView View
        {
            get { return (ServerAddressView)base.View; }
        }

        #endregion

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Binds the presenter to the status label and the details button while the view is
            // shown; ViewWillDisappear detaches it.
            _statusPresenter.Attach(labelStatus, btnErrorDetails);
            // A null Url appears as an empty field.
            tbServerUrl.StringValue = _preferences.Url ?? string.Empty;
        }

        public override void ViewWillDisappear()
        {
            _statusPresenter.Detach();
            base.ViewWillDisappear();
        }

        public Task<ViewConfigurationResult> ConfigureAsync(
            ConfigurationState state,
            CancellationToken cancellationToken)
        {
            var (
                currentState,
                buttons,
                responseAction) = _configurationService.ConfigureServerAddressView(state);

            _preferences = currentState.ServerAddressViewPreferences;

            // When the step is skipped, the button configuration from the service is not used.
            if (_preferences.Skip)
            {
                return Task.FromResult(ViewConfigurationResult.Skip);
            }
            else
            {
                return Task.FromResult(
                    ViewConfigurationResult.LoadWithConfiguration(buttons, responseAction));
            }
        }

        public async Task<ConfigurationState> ConfirmAsync(
            ConfigurationState state,
            CancellationToken cancellationToken)
        {
            if (_preferences.Skip)
            {
                return state;
            }

            var url = string.Empty;
            // AppKit controls are read on the main thread because this async method may be running
            // elsewhere; InvokeOnMainThread waits for the block to finish, so url is set before
            // the check below. The block also clears any earlier status.
            InvokeOnMainThread(() =>
            {
                url = tbServerUrl.StringValue?.Trim();
                _statusPresenter.SetStatus(null, null);
            });

            if (string.IsNullOrEmpty(url) ||
                string.Equals(url, "http://", StringComparison.OrdinalIgnoreCase))
            {
                InvokeOnMainThread(() =>
                {
                    _statusPresenter.SetStatus("Url can't be empty. Please enter a valid url.", null);
                });

                // A validation failure reaches the caller as cancellation, the same exception type
                // the other failure paths throw, and only after the message has been shown.
                throw new TaskCanceledException(null, null, cancellationToken);
            }

            try
            {
                return await _configurationService.ConfirmServerAddressViewAsync(
                    state,
                    url,
                    cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                InvokeOnMainThread(() =>
                {
                    _statusPresenter.SetStatus("Operation canceled.", null);
                });
                throw new TaskCanceledException(null, null, cancellationToken);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                // A server-version mismatch gets a fixed explanation. Any other error shows its
                // own message, and the exception is passed along with the text.
                var statusText = ex is ServerVersionNotSupportedException
                    ? "Responding server is not ManicTime Server or it is an older version of ManicTime Server (v3.2 or older), which no longer works with this client."
                    : ex.Message;
                InvokeOnMainThread(() =>
                {
                    _statusPresenter.SetStatus(statusText, ex);
                });
                throw new TaskCanceledException(null, null, cancellationToken);
            }
        }

        [Outlet]
        NSButton btnErrorDetails { get; set; }

        [Outlet]
        NSTextField labelStatus { get; set; }

        [Outlet]
        NSTextField tbServerUrl { get; set; }

        /// <summary>
        /// Disposes each outlet that is still set and nulls it, so calling this again does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnErrorDetails != null)
            {
                btnErrorDetails.Dispose();
                btnErrorDetails = null;
            }

            if (labelStatus != null)
            {
                labelStatus.Dispose();
                labelStatus = null;
            }

            if (tbServerUrl != null)
            {
                tbServerUrl.Dispose();
                tbServerUrl = null;
            }
        }
    }
}
