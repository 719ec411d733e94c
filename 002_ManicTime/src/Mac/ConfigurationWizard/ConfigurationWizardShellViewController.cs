/*
 * Runs a multi-step configuration wizard in a macOS window. It shows one step view at a time and
 * drives each step through a ConfigurationControllerState built from ConfigurationService.
 * WindowDidLoad creates a progress overlay, builds the controller state on a background thread,
 * and then requests the first step. The positive button asks for the next step. The negative
 * button either cancels the step that is running or restarts the wizard in a fresh mode. An async
 * lock serialises step transitions. Each transition revokes the callbacks handed to the previous
 * view, so only the current view can drive the overlay and the buttons.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AsyncHelpers;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Logging;
using Foundation;
using ManicTime.Client.Licensing.Cloud;
using ManicTime.Client.Licensing.Cloud.Settings;
using ManicTime.Client.ApplicationControlling;
using ManicTime.Client.ConfigurationWizard.AuthMethodSelectionView;
using ManicTime.Client.ConfigurationWizard.CloudCredentialsView;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Client.ConfigurationWizard.LocalLicenseView;
using ManicTime.Client.ConfigurationWizard.PublishSettingsView;
using ManicTime.Client.ConfigurationWizard.ServerAddressView;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.Licensing;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ManicTime.Mac.ConfigurationWizard.AuthMethodSelectionView;
using ManicTime.Mac.ConfigurationWizard.CloudCredentialsView;
using ManicTime.Mac.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Mac.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Mac.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Mac.ConfigurationWizard.LocalLicenseView;
using ManicTime.Mac.ConfigurationWizard.PublishSettingsView;
using ManicTime.Mac.ConfigurationWizard.ServerAddressView;
using ManicTime.Mac.ConfigurationWizard.ServerCredentialsView;

namespace ManicTime.Mac.ConfigurationWizard;

/// <summary>
/// Initialize must store the mode and open reason before the window loads, because
/// ResetControllerState reads them when building the first state.
/// </summary>
[Register("ConfigurationWizardShellViewController")]
public class ConfigurationWizardShellViewController : NSWindowController
{
    /// <summary>
    /// Setting the same reference again does nothing. Setting null only clears the field and leaves
    /// the old view on screen until a non-null view replaces it. A non-null view is swapped into
    /// contentView at once, so callers assign it on the main thread.
    /// </summary>
    public NSViewController CurrentConfigurationViewModel
    {
        get => _currentConfigurationViewModel;
        set
        {
            if (_currentConfigurationViewModel == value)
                return;

            _currentConfigurationViewModel = value;
            if (_currentConfigurationViewModel != null)
                SetContentViewController(_currentConfigurationViewModel);
        }
    }

    /// <summary>
    /// Relabels the buttons only when the value changes. WindowDidLoad applies Basic by calling
    /// SetButtonContent directly, so that initial call does not update this backing field.
    /// </summary>
    public ConfigurationButtons ButtonConfiguration
    {
        get => _buttonConfiguration;
        set
        {
            if (_buttonConfiguration == value)
                return;

            _buttonConfiguration = value;
            SetButtonContent(_buttonConfiguration);
        }
    }

    /// <summary>
    /// Stays null until the wizard ends through a finished last step or a cancel with a valid
    /// licence. OnDeleteEvent uses HasValue to tell a finished wizard from an interrupted one.
    /// </summary>
    private bool? _configurationSuccess = null;
    private bool _shutdown = false;
    private readonly ConfigurationService _configurationService;
    /// <summary>
    /// A new source is created for each MakeNextStep attempt and passed to DoMakeStepAsync.
    /// OnCancelTask cancels it so a running step stops and its result is dropped.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// Replaced at the start of every DoMoveNextAsync call. Its token guards the callbacks given to
    /// the view of that transition.
    /// </summary>
    private CancellationTokenSource _revokeViewCommandsCancellationTokenSource = null;

    private readonly ConfigurationWizardController _configurationWizardController;
    private readonly CloudLicenseService _cloudLicenseService;
    private readonly CloudClient _cloudClient;
    private readonly TestServerConnection _testServerConnection;
    private readonly ILU _lu;
    private readonly IApplicationController _applicationController;
    private readonly global::ManicTime.Client.Tracker.Mac.ErrorService _errorService;

    /// <summary>
    /// Passed by ref to each command-invoking view so the view can attach its own cancel logic.
    /// OnCancelTask raises it before cancelling the step token. The empty delegate keeps the
    /// invocation from failing when nothing is attached.
    /// </summary>
    private event EventHandler _onCancelTaskHandler = delegate { };

    /// <summary>
    /// Null until ResetControllerState runs. OnDeleteEvent refuses to close without starting a
    /// transition while it is null.
    /// </summary>
    private ConfigurationControllerState _controllerState = null;
    private ConfigurationMode _configurationMode;
    private ConfigurationOpenReason _openReason;

    private NSViewController _currentConfigurationViewModel = null;

    /// <summary>
    /// Held for the whole of each DoMoveNextAsync transition. OnCancel probes it with a zero
    /// timeout to learn whether a step is in progress.
    /// </summary>
    private readonly AsyncLock _moveNextLock = new();

    private ConfigurationButtons _buttonConfiguration;

    private ProgressOverlay _overlay;

    /// <summary>
    /// These two constructors are the ones the native runtime and nib loading call. The dependency
    /// constructor below loads the ConfigurationWizardShellView nib.
    /// </summary>
    public ConfigurationWizardShellViewController(IntPtr handle) : base(handle) { }

    [Export("initWithCoder:")]
    public ConfigurationWizardShellViewController(NSCoder coder) : base(coder) { }

    public ConfigurationWizardShellViewController(
        ConfigurationService configurationService,
        ConfigurationWizardController configurationWizardController,
        CloudLicenseService cloudLicenseService,
        CloudClient cloudClient,
        TestServerConnection testServerConnection,
        ILU lu,
        IApplicationController applicationController,
        global::ManicTime.Client.Tracker.Mac.ErrorService errorService)
        : base("ConfigurationWizardShellView")
    {
        _configurationService = configurationService;
        _configurationWizardController = configurationWizardController;
        _cloudLicenseService = cloudLicenseService;
        _cloudClient = cloudClient;
        _testServerConnection = testServerConnection;
        _lu = lu;
        _applicationController = applicationController;
        _errorService = errorService;
    }

    public override void AwakeFromNib()
    {
        base.AwakeFromNib();
    }

    /// <summary>
    /// The message comes from the current view only when showMessage is true and that view
    /// implements IConfigurationViewCommandInvoker; otherwise it is null. It needs _overlay, which
    /// exists only between WindowDidLoad and Close.
    /// </summary>
    private void SetRefreshing(bool isRefreshing, bool showMessage = true)
    {
        var message = showMessage && CurrentConfigurationViewModel is IConfigurationViewCommandInvoker commandInvoker
            ? commandInvoker.RefreshingMessage
            : null;
        _overlay.SetRefreshing(isRefreshing, message);
    }

    /// <summary>
    /// The overlay must be created before the first SetRefreshing call. Building the controller
    /// state runs on a worker thread through Task.Run, and the view factories it registers hop back
    /// to the main thread themselves.
    /// </summary>
    public override void WindowDidLoad()
    {
        base.WindowDidLoad();

        _overlay = new ProgressOverlay(Window.ContentView);
        _overlay.OnProgressCancelled += OverlayOnProgressCancelled;
        btnPositive.Activated += BtnPositiveOnActivated;
        btnNegative.Activated += BtnNegativeOnActivated;
        SetRefreshing(true);
        SetButtonContent(ConfigurationButtons.Basic);

        Task
            .Run(ResetControllerState)
            .ContinueWith(_ => DoMoveNextAsync(ConfigurationRequestAction.MakeNextStep))
            .ContinueWith(_ => InvokeOnMainThread(() => { btnPositive.Enabled = true; }))
            .Forget();
    }

    /// <summary>
    /// Detaches the handlers added in WindowDidLoad before disposing the overlay, so no button or
    /// overlay event reaches a disposed overlay.
    /// </summary>
    public override void Close()
    {
        btnPositive.Activated -= BtnPositiveOnActivated;
        btnNegative.Activated -= BtnNegativeOnActivated;
        _overlay.OnProgressCancelled -= OverlayOnProgressCancelled;
        _overlay.Dispose();
        _overlay = null;
        base.Close();
    }

    /// <summary>
    /// Fires when the user cancels from the overlay. It hides the overlay first, then cancels the
    /// running step.
    /// </summary>
    private void OverlayOnProgressCancelled(object sender, EventArgs e)
    {
        SetRefreshing(false);
        OnCancelTask();
    }

    /// <summary>
    /// Removes only subviews that implement IConfigurationWizardView, then sizes the window to the
    /// new view plus a 50-point band. For a 400x300 view the content size becomes 400x350, and
    /// contentView is placed at y = 350 - 300 = 50, at the top of the content area with the band
    /// below it.
    /// </summary>
    private void SetContentViewController(NSViewController viewController)
    {
        this.contentView.Subviews
            .OfType<IConfigurationWizardView>()
            .Cast<NSView>()
            .Each(view => view.RemoveFromSuperview());

        var controllerView = viewController.View;

        var requiredSize = new CGSize(controllerView.Frame.Width, controllerView.Frame.Height + 50);
        Window.SetContentSize(requiredSize);

        var width = controllerView.Frame.Width;
        var height = controllerView.Frame.Height;
        this.contentView.Frame = new CGRect(0, requiredSize.Height - height, width, height);
        this.contentView.AutoresizesSubviews = false;
        this.contentView.AddSubview(viewController.View);
        this.contentView.WantsLayer = true;
    }

    /// <summary>
    /// Both buttons go through OnConfigurationRequest: negative maps to CancelStep and positive to
    /// MakeNextStep.
    /// </summary>
    private void BtnNegativeOnActivated(object sender, EventArgs eventArgs)
    {
        OnConfigurationRequest(ConfigurationRequestAction.CancelStep);
    }

    private void BtnPositiveOnActivated(object sender, EventArgs eventArgs)
    {
        OnConfigurationRequest(ConfigurationRequestAction.MakeNextStep);
    }

    private void OnConfigurationRequest(ConfigurationRequestAction request)
    {
        switch (request)
        {
            case ConfigurationRequestAction.MakeNextStep:
                OnNextStep();
                break;
            case ConfigurationRequestAction.CancelStep:
                OnCancel();
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(request), request, null);
        }
    }

    /// <summary>
    /// Builds the initial state from the stored mode and open reason. If that fails, the error is
    /// logged and shown, then rethrown. Each factory creates its NSViewController through the
    /// generic InvokeOnMainThread helper. AppKit views must be created on the main thread, and this
    /// method runs off it.
    /// </summary>
    private void ResetControllerState()
    {
        CurrentConfigurationViewModel = null;

        ConfigurationState initialState;
        try
        {
            initialState = _configurationService.InitializeState(_configurationMode, _openReason);
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
            ShowError(ex);
            throw;
        }

        _controllerState = ConfigurationControllerState.Create(
            initialState,
            () => this.InvokeOnMainThread<IConfigurationSourceConfigurationView>(() =>
                new ConfigurationSourceViewController(_configurationService)),
            () => InvokeOnMainThread<ILocalLicenseConfigurationView>(() =>
                new LocalLicenseViewController(_configurationService, _lu)),
            () => InvokeOnMainThread<ICloudCredentialsConfigurationView>(() =>
                new CloudCredentialsViewController(_configurationService, _cloudLicenseService, _cloudClient)),
            () => InvokeOnMainThread<IDeviceSelectionConfigurationView>(() =>
                new DeviceSelectionViewController(Window, _configurationService)),
            () => InvokeOnMainThread<IPublishSettingsConfigurationView>(() =>
                new PublishSettingsViewController(_configurationService)),
            () => InvokeOnMainThread<IServerCredentialsConfigurationView>(() =>
                new ServerCredentialsViewController(_configurationService, _testServerConnection, _errorService)),
            () => InvokeOnMainThread<IServerAddressConfigurationView>(() =>
                new ServerAddressViewController(_configurationService, _errorService)),
            () => InvokeOnMainThread<IAuthMethodSelectionConfigurationView>(() =>
                new AuthMethodSelectionViewController(_configurationService, _errorService)),
            () => InvokeOnMainThread<IFinishConfigurationView>(() =>
                new FinishConfigurationViewController(_configurationService)));
    }

    /// <summary>
    /// Handles one transition under _moveNextLock, which it waits on without a timeout. It first
    /// revokes the previous view's callbacks, then shows the overlay and disables the positive
    /// button. CancelStep either ends the wizard or reinitialises it and queues a fresh first step.
    /// MakeNextStep asks the controller state for the next view and installs it. Any failure other
    /// than cancellation is logged, shown, and closes the window.
    /// </summary>
    private async Task DoMoveNextAsync(ConfigurationRequestAction requestAction)
    {
        Task onCompleteTask = null;
        // This cancels the token handed to the previous view's SetInvokeCommands before waiting on
        // the lock. A view being replaced can then no longer toggle the overlay or the buttons,
        // even while an earlier step still holds the lock. The ??= only matters on the first call,
        // when there is nothing to revoke yet.
        _revokeViewCommandsCancellationTokenSource ??= new CancellationTokenSource();
        _revokeViewCommandsCancellationTokenSource.Cancel();
        _revokeViewCommandsCancellationTokenSource.Dispose();
        _revokeViewCommandsCancellationTokenSource = new CancellationTokenSource();
        var revokeCommandsCancellationToken = _revokeViewCommandsCancellationTokenSource.Token;
        try
        {
            // The using declaration releases the lock when the try block is left, before the catch
            // and finally blocks run.
            using var moveNextLock = await _moveNextLock
                .TryLockAsync(Timeout.InfiniteTimeSpan, CancellationToken.None)
                .ConfigureAwait(false);

            InvokeOnMainThread(() =>
            {
                // The overlay message appears only for MakeNextStep; a cancel shows the overlay
                // without text.
                SetRefreshing(true, requestAction == ConfigurationRequestAction.MakeNextStep);
                btnPositive.Enabled = false;
            });

            if (requestAction == ConfigurationRequestAction.CancelStep)
            {
                _configurationService.ExitAsync().Forget();
                // If the current view overrides its response with EditServer, the wizard restarts
                // in server configuration mode for a manual open. Otherwise it restarts in initial
                // mode for an initial open.
                var editServer = CurrentConfigurationViewModel is IOverrideResponseAction { CustomResponseAction: ConfigurationResponseAction.EditServer };
                // With a valid licence nothing is left to configure: the wizard ends as a finished one does.
                if (!editServer && _configurationService.IsLicenseValid())
                {
                    _configurationSuccess = true;
                    CloseWindow();
                    return;
                }
                Initialize(editServer ? ConfigurationMode.ServerConfiguration : ConfigurationMode.Initial, editServer ? ConfigurationOpenReason.Manual : ConfigurationOpenReason.Initial);
                ResetControllerState();

                // The new MakeNextStep call is started while this call still holds the lock. It
                // revokes callbacks and then waits on the lock, so it is awaited only after the
                // try block has released the lock. Awaiting it inside that block would wait on a
                // lock this call holds.
                onCompleteTask = DoMoveNextAsync(ConfigurationRequestAction.MakeNextStep);
            }
            else
            {
                _cancellationTokenSource = new CancellationTokenSource();
                try
                {
                    // The shell passes itself to DoMakeStepAsync along with the per-step token,
                    // which OnCancelTask can cancel.
                    var (responseAction, nextView, controllerState) = await _controllerState.DoMakeStepAsync(
                        this,
                        _cancellationTokenSource.Token).ConfigureAwait(false);

                    // A step cancelled through OnCancelTask has its result dropped here.
                    // OnCancelTask has already hidden the overlay.
                    if (_cancellationTokenSource.IsCancellationRequested)
                        return;

                    // No next view: the last step is confirmed and the wizard is done.
                    if (nextView == null)
                    {
                        _configurationSuccess = true;
                        CloseWindow();
                        return;
                    }

                    // A view with OverridesNextCommand keeps the positive button disabled
                    // here and enables it itself through the registered callbacks.
                    var overrideNextStepCommand = nextView is IConfigurationViewCommandInvoker { OverridesNextCommand: true };

                    InvokeOnMainThread(() =>
                    {
                        btnPositive.Enabled = !overrideNextStepCommand;
                        btnNegative.Enabled = true;
                        SetRefreshing(false);
                    });

                    // If a newer transition has already started, this view gets no callbacks and
                    // is not shown.
                    if (revokeCommandsCancellationToken.IsCancellationRequested)
                        return;

                    // Each local callback checks the revoke token before marshalling to the main
                    // thread. Once the next transition starts, calls from a replaced view do
                    // nothing.
                    void SetIsRefreshingEnabled(bool isRefreshing)
                    {
                        if (revokeCommandsCancellationToken.IsCancellationRequested)
                            return;
                        InvokeOnMainThread(() => { SetRefreshing(isRefreshing); });
                    }

                    void InvokeNextCommand(Action<NSButton> buttonAction)
                    {
                        if (revokeCommandsCancellationToken.IsCancellationRequested)
                            return;

                        InvokeOnMainThread(() => { buttonAction(btnPositive); });
                    }

                    void InvokeCancelCommand(Action<NSButton> buttonAction)
                    {
                        if (revokeCommandsCancellationToken.IsCancellationRequested)
                            return;

                        InvokeOnMainThread(() => { buttonAction(btnNegative); });
                    }

                    if (nextView is IConfigurationViewCommandInvoker commandInvoker)
                    {
                        // Passing the event field by ref lets the view attach directly to the
                        // handler that OnCancelTask raises.
                        commandInvoker.SetInvokeCommands(
                            SetIsRefreshingEnabled,
                            ref _onCancelTaskHandler,
                            InvokeNextCommand,
                            InvokeCancelCommand);
                    }

                    InvokeOnMainThread(() =>
                    {
                        // When the controller state has no button configuration, the buttons keep
                        // their current labels.
                        if (_controllerState.ButtonConfiguration.HasValue)
                            ButtonConfiguration = _controllerState.ButtonConfiguration.Value;
                        // nextView is typed as an interface, and every view factory in
                        // ResetControllerState builds an NSViewController.
                        CurrentConfigurationViewModel = (NSViewController)nextView;
                    });
                }
                catch (OperationCanceledException)
                {
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure outside cancellation ends the wizard: it is logged, shown to the user,
            // and the window closes.
            ApplicationLog.WriteError(ex);
            ShowError(ex);
            CloseWindow();
        }
        finally
        {
            // Runs on every exit path, including the early returns, so the overlay never stays
            // cancellable after a transition.
            _overlay.IsCancellable = false;
        }

        if (onCompleteTask != null)
            await onCompleteTask.ConfigureAwait(false);
    }

    /// <summary>
    /// Async void, because it is called from a button handler. DoMoveNextAsync catches its own
    /// exceptions apart from those thrown in its finally block.
    /// </summary>
    private async void OnNextStep()
    {
        await DoMoveNextAsync(ConfigurationRequestAction.MakeNextStep);
    }

    /// <summary>
    /// If the zero-timeout probe fails, a step holds the lock, so the running step is cancelled
    /// instead of queuing a restart. If the probe succeeds, the lock is released at once and
    /// CancelStep acquires it again inside DoMoveNextAsync.
    /// </summary>
    private async void OnCancel()
    {
        var lockDisposable = await _moveNextLock.TryLockAsync(TimeSpan.Zero, CancellationToken.None)
            .ConfigureAwait(false);

        if (lockDisposable == null)
        {
            OnCancelTask();
            return;
        }

        lockDisposable.Dispose();
        await DoMoveNextAsync(ConfigurationRequestAction.CancelStep);
    }

    /// <summary>
    /// Hides the base property with a cast to the nib's window class, so every use gets the
    /// concrete window type.
    /// </summary>
    public new ConfigurationWizardShellView Window => (ConfigurationWizardShellView)base.Window;

    /// <summary>
    /// Hidden buttons also get an empty title. An unknown value throws ArgumentOutOfRangeException.
    /// </summary>
    private void SetButtonContent(ConfigurationButtons buttons)
    {
        switch (buttons)
        {
            case ConfigurationButtons.Basic:
                btnPositive.Title = "Next";
                btnPositive.Hidden = false;
                btnNegative.Title = "Cancel";
                btnNegative.Hidden = false;
                break;
            case ConfigurationButtons.BasicDefaultFocus:
                btnPositive.Title = "Ok";
                btnPositive.Hidden = false;
                btnNegative.Title = "Cancel";
                btnNegative.Hidden = false;
                break;
            case ConfigurationButtons.AutonomousModeLicenseType:
                btnPositive.Title = "Ok";
                btnPositive.Hidden = false;
                btnNegative.Title = string.Empty;
                btnNegative.Hidden = true;
                break;
            case ConfigurationButtons.StartupExit:
                btnPositive.Title = string.Empty;
                btnPositive.Hidden = true;
                btnNegative.Title = "Cancel";
                btnNegative.Hidden = false;
                break;
            case ConfigurationButtons.StartupOkExit:
                btnPositive.Title = "Ok";
                btnPositive.Hidden = false;
                btnNegative.Title = "Exit";
                btnNegative.Hidden = false;
                break;
            case ConfigurationButtons.StartupNextExit:
                btnPositive.Title = "Next";
                btnPositive.Hidden = false;
                btnNegative.Title = "Exit";
                btnNegative.Hidden = false;
                break;
            case ConfigurationButtons.StartupExitDefaultFocus:
                btnPositive.Title = string.Empty;
                btnPositive.Hidden = true;
                btnNegative.Title = "Exit";
                btnNegative.Hidden = false;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(buttons), buttons, null);
        }
    }

    /// <summary>
    /// Besides the setup before the window loads, the CancelStep branch calls this to switch mode
    /// before rebuilding the controller state.
    /// </summary>
    public void Initialize(ConfigurationMode configurationMode, ConfigurationOpenReason configurationOpenReason)
    {
        _configurationMode = configurationMode;
        _openReason = configurationOpenReason;
    }

    /// <summary>
    /// Marshals to the main thread because callers include worker-thread continuations.
    /// </summary>
    private void ShowError(Exception e)
    {
        InvokeOnMainThread(() => { _errorService.ShowError(e, false); });
    }


    /// <summary>
    /// Views are notified first, then the per-step token is cancelled, then the overlay is hidden.
    /// The null check covers a call made before any MakeNextStep has created a source.
    /// </summary>
    private void OnCancelTask()
    {
        _onCancelTaskHandler(this, EventArgs.Empty);
        _cancellationTokenSource?.Cancel();

        InvokeOnMainThread(() => { SetRefreshing(false); });
    }

    /// <summary>
    /// PerformClose acts like a click on the window's close button and is dispatched to the main
    /// thread, so worker code can call it.
    /// </summary>
    private void CloseWindow()
    {
        InvokeOnMainThread(() => { Window.PerformClose(this); });
    }


    /// <summary>
    /// Returns true to let the window close. An unfinished wizard with a controller state returns
    /// false, and the finally block then starts a transition. AutonomousModeLicenseType maps to
    /// MakeNextStep; every other value, including a null configuration through the discard arm,
    /// maps to CancelStep. The return value is fixed before the finally block runs. DoMoveNextAsync
    /// runs synchronously up to its first await, so callbacks are revoked before the caller sees
    /// false.
    /// </summary>
    public bool OnDeleteEvent(Action<bool> setIsShuttingDown)
    {
        if (!_configurationSuccess.HasValue)
        {
            if (_controllerState == null)
                return false;

            try
            {
                return false;
            }
            finally
            {
                DoMoveNextAsync(_controllerState.ButtonConfiguration switch
                    {
                        ConfigurationButtons.Basic => ConfigurationRequestAction.CancelStep,
                        ConfigurationButtons.BasicDefaultFocus => ConfigurationRequestAction.CancelStep,
                        ConfigurationButtons.StartupExit => ConfigurationRequestAction.CancelStep,
                        ConfigurationButtons.StartupOkExit => ConfigurationRequestAction.CancelStep,
                        ConfigurationButtons.StartupNextExit => ConfigurationRequestAction.CancelStep,
                        ConfigurationButtons.StartupExitDefaultFocus => ConfigurationRequestAction.CancelStep,

                        ConfigurationButtons.AutonomousModeLicenseType => ConfigurationRequestAction.MakeNextStep,
                        _ => ConfigurationRequestAction.CancelStep
                    })
                    .Forget();
            }
        }

        if (_shutdown)
        {
            // A confirm result of 0 marks the shutdown, closes the window on the main thread and
            // exits the application. Any other result leaves the window open. Either way the
            // method returns false, so the close request itself is refused.
            WindowHelper.ShowConfirmBox(
                Window,
                "License type not selected",
                "You have not selected license type. This will shutdown ManicTime.\nAre you sure you want to continue?",
                result =>
                {
                    if (result != 0)
                        return;

                    setIsShuttingDown(true);
                    InvokeOnMainThread(Close);
                    _applicationController.ExitAsync().Forget();
                }, "Yes", "No");
            return false;
        }

        return true;
    }

    /// <summary>
    /// These outlets are connected by the nib and stay null until it loads.
    /// </summary>
    [Outlet] private NSButton btnNegative { get; set; }

    [Outlet] private NSButton btnPositive { get; set; }

    [Outlet] private NSView contentView { get; set; }

    /// <summary>
    /// Disposes each outlet that is set and nulls it, so calling it again does nothing.
    /// </summary>
    void ReleaseDesignerOutlets()
    {
        if (btnNegative != null)
        {
            btnNegative.Dispose();
            btnNegative = null;
        }

        if (btnPositive != null)
        {
            btnPositive.Dispose();
            btnPositive = null;
        }

        if (contentView != null)
        {
            contentView.Dispose();
            contentView = null;
        }
    }

    /// <summary>
    /// NSObject.InvokeOnMainThread blocks until the delegate has run, so result is assigned before
    /// it is returned. The constraint limits this helper to the configuration view factories.
    /// </summary>
    private T InvokeOnMainThread<T>(Func<T> action) where T : IConfigurationView
    {
        T result = default(T);
        InvokeOnMainThread(() => { result = action(); });
        return result;
    }
}
