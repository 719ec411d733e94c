/*
 * Drives the menu-bar popup: on each appearance it rebuilds server, preferences,
 * accessibility-warning and version-button state from a fresh settings snapshot, then subscribes
 * to off-the-record and version-update streams. Those streams are observed on the task pool, so
 * every handler that touches controls marshals back through the synchronization context with a
 * blocking Send. A private status value (unlicensed, running or off the record) decides whether
 * licensed-only menu items are shown, and it cannot move from unlicensed to off the record. Menu
 * actions hand work to schedules, window managers or the configuration wizard, then close the
 * popup through the callback given to Initialize, which must be called before the popup is first
 * shown.
 */
using AppKit;
using CoreGraphics;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.ObservableClocks;
using Oblatix.ManicTime.Shared.SystemInformation;
using Foundation;
using ManicTime.Client.Away.SuspendAwayNotification;
using ConfigurationState = ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.Licensing;
using ManicTime.Client.ScheduledTracking;
using ManicTime.Client.Settings;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Tracker;
using ManicTime.Client.Tracker.ScheduledTracking;
using ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord;
using ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.TimeLimitedOffTheRecord;
using ManicTime.Client.Tracker.VersionCheck;
using ManicTime.Mac.AssistiveView;
using ManicTime.Mac.ConfigurationWizard;
using System.Reactive.Linq;

namespace ManicTime.Mac;

[Register("MainMenuPopupController")]
internal class MainMenuPopupController : NSViewController
{
    /// <summary>
    /// Casts the base view to the nib's root view type.
    /// </summary>
    public new MainMenuPopup View => (MainMenuPopup)base.View;
    /// <summary>
    /// Stays null until the first assignment through Status, so the first value set always differs
    /// from it and raises OnStatusChanged.
    /// </summary>
    private ApplicationStatus? _status;
    private readonly SynchronizationContext _synchronizationContext;
    private ApplicationStatus Status
    {
        // While unset this reads as Unlicensed, the enum's zero value.
        get => _status ?? default;
        set
        {
            if (value == _status)
                return;

            // A licensed-state decision is never overwritten by an off-the-record one, so the
            // licensed-only menu items stay hidden until Running is set.
            if (value == ApplicationStatus.OffTheRecord && _status == ApplicationStatus.Unlicensed)
                return;


            _status = value;
            OnStatusChanged(value);
        }
    }

    /// <summary>
    /// Set only when a newer version than the installed one is reported; read by
    /// OnVersionButtonClick.
    /// </summary>
    private string _newVersionDownloadUrl;
    private ConfigureServerViewController _configureServerViewController;

    private ConfigureServerViewController ConfigureServerViewController
    {
        get
        {
            // Created on first use from the factory and handed the close callback at that moment,
            // so Initialize has to run before this is first read.
            if (_configureServerViewController == null)
            {
                _configureServerViewController = _configureServerViewControllerFunc();
                _configureServerViewController.Initialize(_closePopupWindow);
            }

            return _configureServerViewController;
        }
    }

    private SendNowViewController _sendNowViewController;

    private SendNowViewController SendNowViewController
    {
        get
        {
            // Same lazy pattern as ConfigureServerViewController: built once and reused across
            // every later appearance of the popup.
            if (_sendNowViewController == null)
            {
                _sendNowViewController = _sendNowViewControllerFunc();
                _sendNowViewController.Initialize(_closePopupWindow);
            }

            return _sendNowViewController;
        }
    }

    private readonly ConfigurationWizardWindowController _configurationWizardWindowController;
    private readonly ManualOffTheRecordSchedule _manualOffTheRecordSchedule;
    private readonly TimeLimitedOffTheRecordSchedule _timeLimitedOffTheRecordSchedule;
    private readonly OffTheRecordStateUpdater _offTheRecordStateUpdater;
    private readonly IObserver<QuitRequestedEvent> _quitRequestedEventObserver;
    /// <summary>
    /// Assigned by Initialize; each menu action calls it to dismiss the popup.
    /// </summary>
    private Action<NSObject> _closePopupWindow;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly Func<SendNowViewController> _sendNowViewControllerFunc;
    private readonly Func<ConfigureServerViewController> _configureServerViewControllerFunc;
    private readonly WindowManager _windowManager;
    private readonly VersionChecker _versionChecker;
    private readonly ILR _lr;
    private readonly IObservableLicenseStatus _observableLicenseStatus;
    private readonly SuspendAwayNotificationService _suspendAwayNotificationService;
    /// <summary>
    /// Created anew in ViewWillAppear and disposed in ViewWillDisappear, so each showing holds only
    /// its own subscriptions.
    /// </summary>
    private IDisposable _offTheRecordChangedSubscription;
    private IDisposable _versionUpdateAvailabilitySubscription;

    /// <summary>
    /// Loads the view from the "MainMenuPopup" nib in the main bundle; the send-now and
    /// configure-server controllers are taken as factories and built only when first needed.
    /// </summary>
    public MainMenuPopupController(
        SynchronizationContext synchronizationContext,
        Func<SendNowViewController> sendNowViewControllerFunc,
        Func<ConfigureServerViewController> configureServerViewControllerFunc,
        WindowManager windowManager,
        ConfigurationWizardWindowController configurationWizardWindowController,
        ManualOffTheRecordSchedule manualOffTheRecordSchedule,
        TimeLimitedOffTheRecordSchedule timeLimitedOffTheRecordSchedule,
        OffTheRecordStateUpdater offTheRecordStateUpdater,
        IObserver<QuitRequestedEvent> quitRequestedEventObserver,
        GlobalAppSettings globalAppSettings,
        VersionChecker versionChecker,
        ILR lr,
        IObservableLicenseStatus observableLicenseStatus,
        SuspendAwayNotificationService suspendAwayNotificationService)
        : base("MainMenuPopup", NSBundle.MainBundle)
    {
        _synchronizationContext = synchronizationContext;
        _windowManager = windowManager;
        _configurationWizardWindowController = configurationWizardWindowController;
        _manualOffTheRecordSchedule = manualOffTheRecordSchedule;
        _timeLimitedOffTheRecordSchedule = timeLimitedOffTheRecordSchedule;
        _offTheRecordStateUpdater = offTheRecordStateUpdater;
        _quitRequestedEventObserver = quitRequestedEventObserver;
        _globalAppSettings = globalAppSettings;
        _versionChecker = versionChecker;
        _lr = lr;
        _observableLicenseStatus = observableLicenseStatus;
        _suspendAwayNotificationService = suspendAwayNotificationService;
        _sendNowViewControllerFunc = sendNowViewControllerFunc;
        _configureServerViewControllerFunc = configureServerViewControllerFunc;
    }

    /// <summary>
    /// Must be called before the popup first appears, because actions and the lazily built child
    /// controllers use this callback.
    /// </summary>
    public void Initialize(Action<NSObject> closePopupWindow) => _closePopupWindow = closePopupWindow;

    public override void ViewDidAppear()
    {
        // Reads a fresh snapshot on each appearance, so a settings change made while the popup was
        // closed shows on the next opening.
        var appSettingsSnapshot = _globalAppSettings.GetSnapshot();
        RefreshAwayNotificationsVisibility(appSettingsSnapshot);
        base.ViewDidAppear();
    }

    public override void ViewWillAppear()
    {
        // Runs before the subscriptions below exist, so the controls first show cached or current
        // values and later pushes update them.
        SetInitialState();

        // The overlay is added on top of the pop-up button so clicks go to
        // HandleBtnPopUpOffTheRecordClick instead of the button's own menu. This runs on every
        // appearance, so the overlay of the showing before is removed first.
        foreach (var overlay in View.Subviews.OfType<MouseHandlerNSViewOverlay>()) overlay.RemoveFromSuperview();
        var popupMouseHandler = new MouseHandlerNSViewOverlay(btnPopUpOffTheRecord, HandleBtnPopUpOffTheRecordClick);
        View.AddSubview(popupMouseHandler);

        // Updates arrive on the task pool; OnOffTheRecordChanged switches back to the UI context
        // itself.
        _offTheRecordChangedSubscription = _offTheRecordStateUpdater
            .Observe()
            .ObserveOn(Schedulers.TaskPool)
            .SafeSubscribe(OnOffTheRecordChanged);

        _versionUpdateAvailabilitySubscription = _versionChecker
            .ObserveVersionUpdateAvailability() 
            .ObserveOn(Schedulers.TaskPool)
            .SafeSubscribe(RefreshVersionUpdateAvailable);
        // Uses the off-the-record menu item as it stands now, which may still hold the previous
        // showing's state if the new subscription has not pushed yet.
        UpdateLicenseState(_observableLicenseStatus.LicenseStatus);
        base.ViewWillAppear();
    }

    /// <summary>
    /// The menu item's On state means tracking is currently on the record (see
    /// OnOffTheRecordChanged). When it is Off, a click simply goes back on the record and closes
    /// the popup; when it is On, the button's menu of off-the-record choices is shown instead.
    /// </summary>
    private bool HandleBtnPopUpOffTheRecordClick(NSEvent mouseEvent)
    {
        var setOffTheRecord = menuItemOffTheRecordState.State == NSCellStateValue.On;
        if (!setOffTheRecord)
        {
            _manualOffTheRecordSchedule.SetOffTheRecord(setOffTheRecord);
            _closePopupWindow(menuItemOffTheRecordState);
            return true;
        }

        var menu = btnPopUpOffTheRecord.Menu;
        if (menu is null)
            return false;

        // Anchors the menu at the left edge and at the button's height, in the button's own
        // coordinates.
        var location = new CGPoint(x: 0, y: btnPopUpOffTheRecord.Bounds.Height);

        menu.PopUpMenu(null, location, btnPopUpOffTheRecord);
        return true;
    }

    public override void ViewWillDisappear()
    {
        // Null-conditional because the popup can disappear without having appeared, leaving both
        // fields unassigned.
        _offTheRecordChangedSubscription?.Dispose();
        _versionUpdateAvailabilitySubscription?.Dispose();
        base.ViewWillDisappear();
    }

    private void SetInitialState()
    {
        // Removes only the first subview, which is the child view added on the previous showing,
        // so the server area never holds two child views at once.
        if (ServerStatusView.Subviews.Length != 0)
            ServerStatusView.Subviews[0].RemoveFromSuperview();
        var appSettingsSnapshot = _globalAppSettings.GetSnapshot();
        var server = appSettingsSnapshot.GetServer();
        // With a server configured, the send-now view is shown and the menu title depends on
        // whether the credentials are cloud credentials; without one, the configure-server view
        // and title are used.
        if (server != null)
        {
            ServerStatusView.AddSubview(SendNowViewController.View);
            menuConfigureServer.Title = server.Credentials is ManicTime.Client.Licensing.Cloud.CloudCommunication.CloudCredentials ? "Cloud settings" : "Server settings";
        }
        else
        {
            ServerStatusView.AddSubview(ConfigureServerViewController.View);
            menuConfigureServer.Title = "Configure server";
        }

        btnPreferences.Hidden = !appSettingsSnapshot.GetGeneralAllowEditSettings();

        // The warning is hidden if the user opted out of the accessibility view or the process
        // already has accessibility trust.
        btnAssistiveNotEnabledWarning.Hidden =
            appSettingsSnapshot.Get<bool>("tracking.dontShowAccessibilityView") ||
            NativeFunctions.IsProcessTrustedWithOptions();

        // The enabled flag is applied only when the observable already holds a value; otherwise
        // the button keeps its current enabled state.
        if (_offTheRecordStateUpdater.ObserveManualOffTheRecordEnabled().TryGetValue(out var manualOffTheRecordEnabled))
            btnPopUpOffTheRecord.Enabled = manualOffTheRecordEnabled.Enabled;

        // Seeds the version button from the checker's last known details before the update stream
        // delivers anything.
        RefreshVersionUpdateAvailable(_versionChecker.NewVersionDetails);
    }

    /// <summary>
    /// The day-start shift decides which calendar date "now" belongs to, so suspension is checked
    /// against that shifted date. The re-enable item is shown only when coming-from-away
    /// notifications are turned on and they are suspended for that date.
    /// </summary>
    private void RefreshAwayNotificationsVisibility(IGlobalAppSettingsSnapshot snapshot)
    {
        var localDateOnly = ObservableClock.Now.ToLocalDateOnly(snapshot.GetDayStartShift());
        var shouldShowSuspendIndicator = snapshot.GetPrivacyAndNotificationsComingFromAwayNotification() &&
                                         snapshot.ShouldSuspendAwayNotificationForDate(localDateOnly);
        
        // Send blocks the caller until the UI context has run the update.
        _synchronizationContext.Send(_ =>
        {
            btnEnableAwayNotifications.Hidden = !shouldShowSuspendIndicator;
        }, null);
    }

    /// <summary>
    /// Off the record sets the item to Off with the "Go on the record" title; on the record sets it
    /// to On with "Go off the record". HandleBtnPopUpOffTheRecordClick and UpdateLicenseState both
    /// read this state back.
    /// </summary>
    private void OnOffTheRecordChanged(ScheduledOffTheRecordStateChanged e)
        => _synchronizationContext.Send(_ =>
        {
            if (e.IsOffTheRecord)
            {
                menuItemOffTheRecordState.State = NSCellStateValue.Off;
                menuItemOffTheRecordState.Image = menuItemOffTheRecordState.OffStateImage;
                menuItemOffTheRecordState.Title = "Go on the record";
                return;
            }

            menuItemOffTheRecordState.State = NSCellStateValue.On;
            menuItemOffTheRecordState.Image = menuItemOffTheRecordState.OnStateImage;
            menuItemOffTheRecordState.Title = "Go off the record";
        }, null);

    /// <summary>
    /// Always shows the installed version, centered. For example, with 5.1.0 installed and a
    /// reported version "5.2.0", the parse succeeds and 5.2.0 is greater, so the URL is stored and
    /// the text turns red and underlined. A null details object or an unparsable version leaves the
    /// plain title.
    /// </summary>
    private void RefreshVersionUpdateAvailable(VersionDetails versionUpdate)
        => _synchronizationContext.Send(_ =>
        {
            var installedVersion = SystemInfo.Current.ApplicationVersion;
            var title = new NSMutableAttributedString(installedVersion.ToString());
            var paragraphStyle = new NSMutableParagraphStyle();
            
            paragraphStyle.Alignment = NSTextAlignment.Center;
            
            // One range covering the whole string, reused for every attribute added below.
            var range = new NSRange(0, title.Length);

            title.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, range);
            btnVersionInfo.Alignment = NSTextAlignment.Center;
            
            if (Version.TryParse(versionUpdate?.Version, out var remoteVersion) && remoteVersion > installedVersion)
                {
                    _newVersionDownloadUrl = versionUpdate.MustNotBeNull().DownloadUrl;
                    title.AddAttribute(NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt32((int)NSUnderlineStyle.Single), range);
                    title.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.Red, range);
                }

            btnVersionInfo.AttributedTitle = title;
        }, null);

    private void UpdateLicenseState(LicenseStatus licenseStatus)
    {
        // An invalid license wins over any off-the-record state.
        if (!licenseStatus.IsValid())
        {
            SetApplicationStatus(ApplicationStatus.Unlicensed);
            return;
        }

        // Off on the menu item means off the record; this is refused by the Status setter when the
        // status is already Unlicensed.
        SetApplicationStatus(menuItemOffTheRecordState.State == NSCellStateValue.Off ? ApplicationStatus.OffTheRecord : ApplicationStatus.Running);
    }

    /// <summary>
    /// Goes through the Status setter, so unchanged values and the unlicensed-to-off-the-record
    /// move are ignored there.
    /// </summary>
    private void SetApplicationStatus(ApplicationStatus applicationStatus) => Status = applicationStatus;

    private void OnStatusChanged(ApplicationStatus newStatus)
        => _synchronizationContext.Send(_ =>
        {
            // All six items share one flag: hidden when unlicensed, shown for Running and
            // OffTheRecord.
            var hideLicensedInfo = newStatus == ApplicationStatus.Unlicensed;
            menuChangeLicense.Hidden = menuAbout.Hidden = menuOpenDataFolder.Hidden = menuExport.Hidden = menuConfigureServer.Hidden = menuPreferences.Hidden = hideLicensedInfo;
        }, null);

    /// <summary>
    /// Outlets are bound by name from the MainMenuPopup nib when the view loads.
    /// </summary>
    [Outlet]
    private NSButton btnAssistiveNotEnabledWarning { get; set; }

    [Outlet]
    private NSMenuItem btnEnableAwayNotifications { get; set; }

    [Outlet]
    private NSPopUpButton btnPopUpOffTheRecord { get; set; }

    [Outlet]
    private NSMenuItem btnPreferences { get; set; }

    [Outlet]
    private NSButton btnVersionInfo { get; set; }

    [Outlet]
    private NSMenuItem menuAbout { get; set; }

    [Outlet]
    private NSMenuItem menuChangeLicense { get; set; }

    [Outlet]
    private NSMenuItem menuConfigureServer { get; set; }

    [Outlet]
    private NSMenuItem menuExport { get; set; }

    [Outlet]
    private NSMenuItem menuItemOffTheRecordState { get; set; }

    [Outlet]
    private NSMenuItem menuOpenDataFolder { get; set; }

    [Outlet]
    private NSMenuItem menuPreferences { get; set; }

    [Outlet]
    private NSView ServerStatusView { get; set; }

    [Action("OnAbout:")]
    private void OnAbout(NSObject sender)
    {
        _windowManager.Show<AboutViewController>(sender);
        _closePopupWindow(sender);
    }

    [Action("OnAssistiveNotEnabledWarningClick:")]
    private void OnAssistiveNotEnabledWarningClick(NSObject sender)
    {
        _windowManager.Show<AssistiveViewController>(sender);
        _closePopupWindow(sender);
    }

    [Action("OnChangeLicense:")]
    private void OnChangeLicense(NSObject sender)
    {
        // Opens the wizard in license mode, passing LicenseStatus.Valid as the status argument.
        _configurationWizardWindowController.ShowWindow(ConfigurationState.ConfigurationMode.License, default, LicenseStatus.Valid, sender);
        _closePopupWindow(sender);
    }

    [Action("OnConfigureServer:")]
    private void OnConfigureServer(NSObject sender)
    {
        // Same wizard call as OnChangeLicense, opened in server-configuration mode instead.
        _configurationWizardWindowController.ShowWindow(ConfigurationState.ConfigurationMode.ServerConfiguration, default, LicenseStatus.Valid, sender);
        _closePopupWindow(sender);
    }

    [Action("OnEnableAwayNotifications:")]
    private void OnEnableAwayNotifications(NSObject sender)
    {
        // Waits for the resume to finish before the popup closes.
        _suspendAwayNotificationService.ResumeAwayNotificationAsync(CancellationToken.None).Wait();
        _closePopupWindow(sender);
    }

    [Action("OnExportDataToFile:")]
    private void OnExportDataToFile(NSObject sender)
    {
        _windowManager.Show<ExportDataViewController>(sender);
        _closePopupWindow(sender);
    }

    [Action("OnOffTheRecord:")]
    private void OnOffTheRecord(NSObject sender)
    {
        // Manual off the record has no end time here, unlike the time-limited actions below.
        _manualOffTheRecordSchedule.SetOffTheRecord(true);
        _closePopupWindow(sender);
    }

    [Action("OnOffTheRecordForFifteenMinutes:")]
    private void OnOffTheRecordForFifteenMinutes(NSObject sender)
    {
        // The duration actions hand off to the time-limited schedule; the resulting state change
        // comes back through the off-the-record stream.
        _timeLimitedOffTheRecordSchedule.ScheduleForDuration(OffTheRecordForDurationEnum.FifteenMinutes);
        _closePopupWindow(sender);
    }

    [Action("OnOffTheRecordForOneHour:")]
    private void OnOffTheRecordForOneHour(NSObject sender)
    {
        _timeLimitedOffTheRecordSchedule.ScheduleForDuration(OffTheRecordForDurationEnum.OneHour);
        _closePopupWindow(sender);
    }

    [Action("OnOffTheRecordUntilTomorrow:")]
    private void OnOffTheRecordUntilTomorrow(NSObject sender)
    {
        _timeLimitedOffTheRecordSchedule.ScheduleForDuration(OffTheRecordForDurationEnum.UntilTomorrow);
        _closePopupWindow(sender);
    }

    [Action("OnOpenDataFolder:")]
    private void OnOpenDataFolder(NSObject sender)
    {
        var appSettingsSnapshot = _globalAppSettings.GetSnapshot();
        // Opens the data directory as a folder URL, so the system shows it rather than treating it
        // as a file.
        NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.CreateFileUrl(appSettingsSnapshot.DataDir(), true, null));
        _closePopupWindow(sender);
    }

    [Action("OnPreferences:")]
    private void OnPreferences(NSObject sender)
    {
        _windowManager.Show<PreferencesViewController>(sender);
        _closePopupWindow(sender);
    }

    [Action("OnQuit:")]
    private void OnQuit(NSObject sender)
    {
        // The popup is dismissed before the quit event is published to observers.
        _closePopupWindow(sender);
        _quitRequestedEventObserver.OnNext(new QuitRequestedEvent());
    }

    [Action("OnVersionButtonClick:")]
    private void OnVersionButtonClick(NSObject sender)
    {
        // Opens a download page only after RefreshVersionUpdateAvailable has stored a URL;
        // otherwise the click just closes the popup.
        if (!string.IsNullOrEmpty(_newVersionDownloadUrl))
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(_newVersionDownloadUrl));
        _closePopupWindow(sender);
    }

    /// <summary>
    /// Disposes each outlet that is still set and nulls it, so a second call skips those already
    /// released.
    /// </summary>
    private void ReleaseDesignerOutlets()
    {
        if (btnAssistiveNotEnabledWarning != null)
        {
            btnAssistiveNotEnabledWarning.Dispose();
            btnAssistiveNotEnabledWarning = null;
        }

        if (btnEnableAwayNotifications != null)
        {
            btnEnableAwayNotifications.Dispose();
            btnEnableAwayNotifications = null;
        }

        if (btnPopUpOffTheRecord != null)
        {
            btnPopUpOffTheRecord.Dispose();
            btnPopUpOffTheRecord = null;
        }

        if (btnPreferences != null)
        {
            btnPreferences.Dispose();
            btnPreferences = null;
        }

        if (btnVersionInfo != null)
        {
            btnVersionInfo.Dispose();
            btnVersionInfo = null;
        }

        if (menuAbout != null)
        {
            menuAbout.Dispose();
            menuAbout = null;
        }

        if (menuChangeLicense != null)
        {
            menuChangeLicense.Dispose();
            menuChangeLicense = null;
        }

        if (menuConfigureServer != null)
        {
            menuConfigureServer.Dispose();
            menuConfigureServer = null;
        }

        if (menuExport != null)
        {
            menuExport.Dispose();
            menuExport = null;
        }

        if (menuItemOffTheRecordState != null)
        {
            menuItemOffTheRecordState.Dispose();
            menuItemOffTheRecordState = null;
        }

        if (menuOpenDataFolder != null)
        {
            menuOpenDataFolder.Dispose();
            menuOpenDataFolder = null;
        }

        if (menuPreferences != null)
        {
            menuPreferences.Dispose();
            menuPreferences = null;
        }

        if (ServerStatusView != null)
        {
            ServerStatusView.Dispose();
            ServerStatusView = null;
        }
    }

    /// <summary>
    /// Unlicensed must remain the zero value, since the Status getter falls back to default while
    /// no status has been set.
    /// </summary>
    private enum ApplicationStatus
    {
        Unlicensed,
        Running,
        OffTheRecord
    }
}
