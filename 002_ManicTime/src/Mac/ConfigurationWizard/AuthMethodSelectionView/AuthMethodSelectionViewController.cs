/*
 * Runs the configuration-wizard page for browser sign-in. ConfigureAsync asks ConfigurationService
 * whether to skip the page and whether a deployment file fixes the user. The view lifecycle wires
 * the sign-in button and the status presenter. SetInvokeCommands stores the wizard's next-command
 * invoker. Once the view has appeared and that invoker is set, sign-in starts on its own, one time
 * only. ConfirmAsync performs the sign-in, shows any failure in the status label and rethrows it
 * as a cancellation.
 */
using AppKit;
using Foundation;
using ManicTime.Client.ConfigurationWizard.AuthMethodSelectionView;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ManicTime.Client.Tracker.Mac;
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using ManicTime.Client.ServerCommunication.MultiMethodAuth;

namespace ManicTime.Mac.ConfigurationWizard.AuthMethodSelectionView;

[Register("AuthMethodSelectionViewController")]
public partial class AuthMethodSelectionViewController : NSViewController, IAuthMethodSelectionConfigurationView, IConfigurationViewCommandInvoker
{
    private readonly ConfigurationService _configurationService;
    private readonly ConfigurationStatusPresenter _statusPresenter;
    /// <summary>
    /// Set by ConfigureAsync; when true, ConfirmAsync returns the incoming state unchanged.
    /// </summary>
    private bool _skipped;
    /// <summary>
    /// Set by ConfigureAsync; it disables the sign-in button and blocks automatic sign-in.
    /// </summary>
    private bool _userDefinedInDeploymentFile;
    /// <summary>
    /// Together with _invokeNextCommand, these two flags gate TryAutoSignIn: the view must have
    /// appeared, the invoker must be set, and the automatic start fires at most once per
    /// controller.
    /// </summary>
    private bool _viewAppeared;
    private bool _autoSignInInvoked;
    // Retained so the browser sign-in can start automatically once the wizard is ready to move to it.
    private Action<Action<NSButton>>? _invokeNextCommand;

    public AuthMethodSelectionViewController(nint handle) : base(handle)
    {
        Initialize();
    }

    [Export("initWithCoder:")]
    public AuthMethodSelectionViewController(NSCoder coder) : base(coder)
    {
        Initialize();
    }

    public AuthMethodSelectionViewController(ConfigurationService configurationService, ErrorService errorService)
        : base("AuthMethodSelectionView", NSBundle.MainBundle)
    {
        _configurationService = configurationService;
        _statusPresenter = new ConfigurationStatusPresenter(errorService);
        Initialize();
    }

    private void Initialize()
    {
    }

    public new AuthMethodSelectionView View => (AuthMethodSelectionView)base.View;

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();

        // Attached and subscribed here, then detached and unsubscribed in ViewWillDisappear, so
        // repeated appearances don't stack handlers.
        _statusPresenter.Attach(labelStatus, btnErrorDetails);
        btnWebSignIn.Activated += BtnWebSignInOnActivated;

        // Reads the flag ConfigureAsync stored; if ConfigureAsync has not run yet, the flag is
        // still false.
        if (_userDefinedInDeploymentFile)
        {
            btnWebSignIn.Enabled = false;
            _statusPresenter.SetStatus("User is set in deployment file and can't be changed here.");
        }
    }

    public override void ViewDidAppear()
    {
        base.ViewDidAppear();
        _viewAppeared = true;

        // ViewDidAppear and SetInvokeCommands can arrive in either order; both call TryAutoSignIn,
        // so whichever comes second starts the sign-in.
        TryAutoSignIn();
    }

    public override void ViewWillDisappear()
    {
        btnWebSignIn.Activated -= BtnWebSignInOnActivated;
        _statusPresenter.Detach();
        base.ViewWillDisappear();
    }

    private void BtnWebSignInOnActivated(object? sender, EventArgs e)
    {
        InvokeWebSignIn();
    }

    private void TryAutoSignIn()
    {
        if (!_viewAppeared || _invokeNextCommand is null || _autoSignInInvoked || _userDefinedInDeploymentFile)
        {
            return;
        }

        // Set before invoking, so any later call returns early.
        _autoSignInInvoked = true;
        InvokeWebSignIn();
    }

    private void InvokeWebSignIn()
    {
        // Does nothing until SetInvokeCommands has supplied the invoker. The callback enables the
        // supplied button and then simulates a click on it.
        _invokeNextCommand?.Invoke(button =>
        {
            button.Enabled = true;
            button.PerformClick(this);
        });
    }

    public bool OverridesNextCommand => true;
    public string RefreshingMessage => "Sign in using the browser window that just opened.";

    public void SetInvokeCommands(Action<bool> setIsRefreshing, ref EventHandler onTaskCancel, Action<Action<NSButton>> invokeNextCommand, Action<Action<NSButton>> invokeCancelCommand)
    {
        // The assignment and TryAutoSignIn run on the main thread, where the lifecycle callbacks
        // read the same fields.
        InvokeOnMainThread(() =>
        {
            _invokeNextCommand = invokeNextCommand;
            TryAutoSignIn();
        });
    }

    public async Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
    {
        var (newState, buttons, responseAction) = await _configurationService
            .ConfigureAuthMethodSelectionViewAsync(state, cancellationToken)
            .ConfigureAwait(false);

        _skipped = newState.AuthMethodSelectionViewPreferences.Skip;
        // A skip returns before UserDefinedInDeploymentFile is read, so that flag keeps its
        // earlier value.
        if (_skipped)
            return ViewConfigurationResult.Skip;

        _userDefinedInDeploymentFile = newState.AuthMethodSelectionViewPreferences.UserDefinedInDeploymentFile;
        return ViewConfigurationResult.LoadWithConfiguration(buttons, responseAction);
    }

    public async Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
    {
        if (_skipped)
        {
            return state;
        }

        // UI changes are marshalled to the main thread because the awaits use
        // ConfigureAwait(false). The status is cleared and the button disabled while sign-in runs.
        InvokeOnMainThread(() =>
        {
            _statusPresenter.SetStatus();
            btnWebSignIn.Enabled = false;
        });

        try
        {
            return await _configurationService.ConfirmAuthMethodSelectionViewAsync(state, null, null, true, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            InvokeOnMainThread(() => _statusPresenter.SetStatus("Operation canceled."));

            // Both failure paths show a status first and then rethrow as a TaskCanceledException
            // on the token, so the caller sees a cancellation instead of the original exception.
            throw new TaskCanceledException(null, null, cancellationToken);
        }
        catch (Exception e)
        {
            ApplicationLog.WriteError(e);

            // A MultiMethodAuthenticationException gets a fixed message; any other error shows its
            // own Message. The exception is also handed to the presenter with the text.
            var statusText = e is MultiMethodAuthenticationException
                ? "Sign-in failed. Please contact your administrator."
                : e.Message;

            InvokeOnMainThread(() => _statusPresenter.SetStatus(statusText, e));

            throw new TaskCanceledException(null, null, cancellationToken);
        }
        finally
        {
            // Runs on success as well; the button stays disabled when the deployment file fixes
            // the user.
            InvokeOnMainThread(() => btnWebSignIn.Enabled = !_userDefinedInDeploymentFile);
        }
    }
}
