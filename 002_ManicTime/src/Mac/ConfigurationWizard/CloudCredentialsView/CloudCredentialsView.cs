/*
 * Runs the wizard's cloud sign-in step by loading an OpenID Connect login into an embedded web
 * view. When sign-in returns an authenticated identity, the controller stores the authorization
 * data and clicks the wizard's Next button, and `ConfirmAsync` hands that data to the
 * configuration service. Each attempt reserves a cancellation scope that cancels any earlier
 * attempt still running; hiding the view cancels the current one. A failed attempt shows a
 * Cancel/Retry dialog. Retry runs a new attempt and Cancel runs the wizard's Cancel command, both
 * through the callbacks that `SetInvokeCommands` stores.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Foundation;
using AppKit;
using CoreGraphics;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.UserSettings.Dto.Common;
using ManicTime.Client.ConfigurationWizard.CloudCredentialsView;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.Licensing.Cloud;
using ManicTime.Client.Licensing.Cloud.Settings;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using Microsoft.Extensions.Logging;
using ManicTime.Client.Licensing.Cloud.CloudAuthentication;
using WebKit;

namespace ManicTime.Mac.ConfigurationWizard.CloudCredentialsView
{
    [Register("CloudCredentialsView")]
    public  class CloudCredentialsView : NSView, IConfigurationWizardView
    {
        public CloudCredentialsView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public CloudCredentialsView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }
    }

    /// <summary>
    /// Handles links that ask the web view for a new window: it opens them in the default browser,
    /// minimizes the wizard window and creates no web view in the app.
    /// </summary>
    internal class OpenTargetBlankUrlsWithDefaultBrowserDelegate : WKUIDelegate
    {
        readonly Func<NSWindow> _getWindowInstance;
        public OpenTargetBlankUrlsWithDefaultBrowserDelegate(Func<NSWindow> getWindowInstance)
        {
            _getWindowInstance = getWindowInstance;
        }
        
        public override WKWebView CreateWebView(WKWebView webView, WKWebViewConfiguration configuration, WKNavigationAction navigationAction, WKWindowFeatures windowFeatures)
        {
            // A null target frame means the navigation asks for a new window, as a target=_blank
            // link does; ordinary in-page navigation is left to the web view.
            if (navigationAction.TargetFrame == null)
            {
                NSWorkspace.SharedWorkspace.OpenUrl(navigationAction.Request.Url);
                // The getter is called now, so it returns whatever window hosts the view at click
                // time.
                _getWindowInstance().Miniaturize(this);
            }

            // Returning null tells WebKit that no new web view was created.
            return null;
        }
    }

    [Register("CloudCredentialsViewController")]
    public class CloudCredentialsViewController : 
        NSViewController, 
        ICloudCredentialsConfigurationView,
        IConfigurationViewCommandInvoker
    {
        private readonly ConfigurationService _configurationService;
        private readonly CloudLicenseService _cloudLicenseService;
        private readonly CloudClient _cloudClient;
        /// <summary>
        /// Lock object that `ReserveListenerScope` enters and its returned disposable exits, both
        /// on the main thread.
        /// </summary>
        private readonly object _invocationCancellationSyncRoot = new object();

        /// <summary>
        /// Each command takes a callback that receives the wizard's button, so the controller can
        /// enable or click it from code.
        /// </summary>
        private Action<Action<NSButton>> _invokeNextCommand;
        private Action<Action<NSButton>> _invokeCancelCommand;
        /// <summary>
        /// Null until a sign-in succeeds, and reset to null by an attempt that returns null;
        /// `ConfirmAsync` refuses to continue while it is null.
        /// </summary>
        private CloudAuthorizationData _authorizationData;
        /// <summary>
        /// Token source of the running sign-in attempt; the disposable from `ReserveListenerScope`
        /// sets it back to null.
        /// </summary>
        private CancellationTokenSource _invocationCancellationTokenSource;

        public CloudCredentialsViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public CloudCredentialsViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public CloudCredentialsViewController(
            ConfigurationService configurationService,
            CloudLicenseService cloudLicenseService,
            CloudClient cloudClient)
            : base(nameof(CloudCredentialsView), NSBundle.MainBundle)
        {
            _configurationService = configurationService;
            _cloudLicenseService = cloudLicenseService;
            _cloudClient = cloudClient;

            Initialize();
        }

        void Initialize()
        {
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // The delegate is set on every appearance, before the sign-in attempt starts loading
            // pages.
            cloudWebView.UIDelegate = new OpenTargetBlankUrlsWithDefaultBrowserDelegate(
                getWindowInstance: () =>
                {
                    return View.Window;
                });

            // Starts sign-in without awaiting it; the result arrives later through the
            // continuation.
            InvokeCloudAuthorizationViewModel();
        }

        public override void ViewWillDisappear()
        {
            // Cancelling ends both a pending login and a wait on the error dialog, and
            // `AuthorizeAsync` then returns null.
            _invocationCancellationTokenSource?.Cancel();
            base.ViewWillDisappear();
        }

        public new CloudCredentialsView View => (CloudCredentialsView)base.View;

        public Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // Only the buttons and action from the service's tuple are used; the result is already
            // complete when returned.
            var (_, buttons, action) = _configurationService.ConfigureCredentialsView(state);

            return Task.FromResult(
                ViewConfigurationResult.LoadWithConfiguration(
                    buttons,
                    action)
            );
        }

        public async Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // Guards against confirming before a sign-in attempt has produced authorization data.
            if (_authorizationData == null)
                throw new InvalidOperationException();

            return await _configurationService.ConfirmCloudCredentialsViewAsync(state, _authorizationData, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Tells the wizard that this view presses Next itself once sign-in finishes.
        /// </summary>
        public bool OverridesNextCommand => true;

        /// <summary>
        /// Keeps only the Next and Cancel invokers; these are the commands the sign-in continuation
        /// uses.
        /// </summary>
        public void SetInvokeCommands(
            Action<bool> setIsRefreshing,
            ref EventHandler onTaskCancel,
            Action<Action<NSButton>> invokeNextCommand,
            Action<Action<NSButton>> invokeCancelCommand)
        {
            _invokeNextCommand = invokeNextCommand;
            _invokeCancelCommand = invokeCancelCommand;
        }

        void OnAuthorizationComplete(CloudAuthorizationData authorizationData)
        {
            // Stored before the null check, so a null result clears data from an earlier attempt.
            _authorizationData = authorizationData;
            
            if (authorizationData == null)
                return;

            // Enables Next before clicking it, so the click goes through even if the wizard had
            // disabled the button.
            _invokeNextCommand.Invoke(
                button =>
                {
                    button.Enabled = true;
                    button.PerformClick(this);
                });
        }

        /// <summary>
        /// A null result, from a login-page cancel or a cancelled attempt, leaves the wizard
        /// waiting on this page, because `OnAuthorizationComplete` stores it and returns.
        /// </summary>
        void InvokeCloudAuthorizationViewModel()
        {
            var license = _cloudLicenseService.GetLicense();

            AuthorizeAsync(license)
                .ContinueWith(task =>
                {
                    // AuthorizeAsync raises OperationCanceledException when the user picks Cancel
                    // in the error dialog. That cancels the task, so the wizard's Cancel command
                    // is run. A faulted task would throw from task.Result instead.
                    if (task.IsCanceled)
                    {
                        _invokeCancelCommand.Invoke(
                            button =>
                            {
                                button.PerformClick(this);
                            });

                        return;
                    }

                    OnAuthorizationComplete(task.Result);
                })
                .Forget();
        }

        /// <summary>
        /// Returns authorization data on success and null when the login reports a user cancel or
        /// this attempt's token is cancelled. It throws `OperationCanceledException` when the user
        /// picks Cancel in the error dialog, and on Retry it calls itself and returns that call's
        /// result.
        /// </summary>
        public async Task<CloudAuthorizationData> AuthorizeAsync(CloudLicense existingCloudLicense)
        {
            // The awaited delay with `ConfigureAwait(false)` moves the rest of the method off the
            // caller's thread, so the blocking dialog wait below does not block the main thread;
            // UI work goes through `InvokeOnMainThread`.
            await Task.Delay(1).ConfigureAwait(false);
            // The scope is disposed when the method exits, however it exits.
            using var scope = ReserveListenerScope(out var cancellationToken);

            // Shows a placeholder page in the web view while the login flow starts.
            var loadingHtmlTemplate = OIDCAuthenticationHtmlResponseBuilder.BuildDefaultHtmlTemplate(
                "Login to ManicTime",
                "Connecting... please wait.");

            InvokeOnMainThread(
                () =>
                {
                    cloudWebView.LoadHtmlString(new NSString(loadingHtmlTemplate), null);
                });

            // Each URL the login flow wants to show is loaded into the embedded web view on the
            // main thread.
            var oidcBrowser = new OIDCAuthenticationBrowser(
                url =>
                {
                    InvokeOnMainThread(
                        () =>
                        {
                            cloudWebView.LoadRequest(new NSUrlRequest(new NSUrl(url)));
                        });
                },
                cancellationToken,
                existingCloudLicense?.Email,
                null,
                true,
                default(Themes?),
                null);

            Duende.IdentityModel.OidcClient.LoginResult loginResult = null;
            try
            {
                loginResult = await _cloudClient
                    .LoginAsync(
                        oidcBrowser,
                        "http://localhost:4005",
                        cancellationToken)
                    .ConfigureAwait(false);

                if (loginResult.IsError)
                {
                    // A "UserCancel" error counts as a normal cancel: the method returns null and
                    // no error dialog appears.
                    if (loginResult.Error == "UserCancel")
                        return null;
                    
                    throw new Exception("Cloud Authorization failed with '" + loginResult.Error + "'");
                }

                // A result without an error still needs an authenticated identity; otherwise the
                // thrown exception reaches the error dialog below.
                var identity = loginResult.User?.Identity;

                if(identity == null)
                    throw new InvalidOperationException("User Identity is not set.");

                if(!identity.IsAuthenticated)
                    throw new InvalidOperationException("User Identity '" + identity.Name + "' is unauthenticated.");

                return new CloudAuthorizationData(
                    loginResult.AccessToken,
                    loginResult.RefreshToken,
                    loginResult.AccessTokenExpiration,
                    loginResult.AuthenticationTime,
                    identity.Name);
            }
            catch (TaskCanceledException ex) when (ex.CancellationToken == cancellationToken)
            {
                return null;
            }
            catch (OperationCanceledException ex) when (ex.CancellationToken == cancellationToken)
            {
                return null;
            }
            catch (Exception ex)
            {
                // Logs the failure, then blocks this background thread until the user answers the
                // Cancel/Retry dialog on the main thread.
                ApplicationLog.WriteError(ex);
                var isCancel = false;
                var mre = new ManualResetEventSlim(false);

                InvokeOnMainThread(
                    () =>
                    {
                        WindowHelper.ShowConfirmBox(View.Window, "There was an error configuring your cloud subscription. Please login again.",
                            "Connection failed", result =>
                            {
                                // A result of 0 is treated as Cancel, the first of the button
                                // titles passed in.
                                if (result == 0)
                                {
                                    isCancel = true;
                                }

                                mre.Set();
                            }, new[] { "Cancel", "Retry" });
                    });

                // Stops waiting if the view disappears; that ends the attempt as a cancelled sign-in
                // does, without the user's Cancel.
                try
                {
                    mre.Wait(cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    return null;
                }

                if (isCancel)
                {
                    // The continuation in `InvokeCloudAuthorizationViewModel` sees this as a
                    // cancelled task and runs the wizard's Cancel command.
                    throw new OperationCanceledException();
                }

                // Retry starts a complete new attempt, which reserves a new scope and reloads the
                // placeholder page.
                return await AuthorizeAsync(existingCloudLicense);
            }
            finally
            {
                oidcBrowser = null;
            }
        }

        /// <summary>
        /// Cancels an earlier attempt that is still running, takes the lock on the main thread and
        /// creates a new token source for the caller. The returned disposable disposes the source,
        /// clears the field and releases the lock on the main thread.
        /// </summary>
        private IDisposable ReserveListenerScope(out CancellationToken cancellationToken)
        {
            if (_invocationCancellationTokenSource != null && _invocationCancellationTokenSource.IsCancellationRequested == false)
            {
                _invocationCancellationTokenSource?.Cancel();
            }

            InvokeOnMainThread(
                () =>
                {
                    Monitor.Enter(_invocationCancellationSyncRoot);
                });

            _invocationCancellationTokenSource = new CancellationTokenSource();
            cancellationToken = _invocationCancellationTokenSource.Token;

            return new Disposable(
                () =>
                {
                    _invocationCancellationTokenSource?.Dispose();
                    _invocationCancellationTokenSource = null;

                    InvokeOnMainThread(
                        () =>
                        {
                            Monitor.Exit(_invocationCancellationSyncRoot);
                        });
                });
        }

        [Outlet]
        WKWebView cloudWebView { get; set; }

        /// <summary>
        /// Disposes the web view outlet and clears the reference, so a repeated call does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (cloudWebView != null)
            {
                cloudWebView.Dispose();
                cloudWebView = null;
            }
        }
    }
}
