/*
 * Shows a macOS preferences window that fills its controls from the global app settings and the
 * auto-start service when the nib loads, then writes them back when the window closes.
 * AwakeFromNib reads one settings snapshot, sets each control's value and whether it may be
 * edited, keeps the screenshot settings for later, and subscribes to the window's WillClose event.
 * WindowWillClose puts every change into a single settings updater and commits it synchronously.
 * It then updates the run-at-load state, may request screen capture access, and disposes the
 * window and the controller. The nib loader fills the controls through the outlet properties,
 * which are backed by private fields.
 */
using System;
using System.Linq;
using AppKit;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Screenshots.Settings;
using ManicTime.Client.Settings;
using Foundation;
using Oblatix.ManicTime.Shared.UserSettings.Dto.Common;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Tracker.Mac;
using ManicTime.Mac.Screenshots;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Store;
using Microsoft.Extensions.DependencyInjection;

namespace ManicTime.Mac;

[Register("PreferencesViewController")]
public class PreferencesViewController : AppKit.NSWindowController
{
    private GlobalAppSettings _globalAppSettings = null!;
    private AutoStartupService _runAtLoadService = null!;
    private readonly ScreenshotStore _screenshotStore = null!;
    private readonly ScreenshotPermissionService _screenshotsPermissionService = null!;
    /// <summary>
    /// Filled in AwakeFromNib and read again in WindowWillClose, so the screenshot fields this
    /// window does not edit are saved with their loaded values.
    /// </summary>
    private TrackerScreenshotSettings _screenshotSettings = null!;
    /// <summary>
    /// Backing fields for the outlet properties below; the nib loader sets them through those
    /// properties.
    /// </summary>
    private AppKit.NSButton _cbObserveApplicationPreventSleep = null!;
    private AppKit.NSComboBox _cbScreenshotCaptureMode = null!;
    private AppKit.NSButton _cbShowAwayViewAfterInactivity = null!;
    private AppKit.NSButton _ctrlCheckForUpdates = null!;
    private AppKit.NSButton _ctrlEnableScreenshots = null!;
    private AppKit.NSButton _ctrlStartOnStartup = null!;
    private AppKit.NSTextField _txtAwayAfterXMinutesOfInactivity = null!;

    #region Constructors

    // Called when created from unmanaged code
    public PreferencesViewController(IntPtr handle) : base(handle)
    {
    }

    // Called when created directly from a XIB file
    [Export("initWithCoder:")]
    public PreferencesViewController(NSCoder coder) : base(coder)
    {
    }

    // Call to load from the XIB/NIB file
    public PreferencesViewController(
        GlobalAppSettings globalAppSettings,
        AutoStartupService runAtLoadService,
        ScreenshotStore screenshotStore,
        ScreenshotPermissionService screenshotsPermissionService
    )
        : base("PreferencesView")
    {
        // Only this constructor stores the services that AwakeFromNib and WindowWillClose use.
        _globalAppSettings = globalAppSettings;
        _runAtLoadService = runAtLoadService;
        _screenshotStore = screenshotStore;
        _screenshotsPermissionService = screenshotsPermissionService;
    }

    // Shared initialization code
    public override void AwakeFromNib()
    {
        base.AwakeFromNib();

        // Every control gets two things from this one snapshot: its value, and whether the user
        // may change it through the matching CanUpdate check.
        var settings = _globalAppSettings.GetSnapshot()!;

        // Settings
        ctrlCheckForUpdates.State = settings.Get<bool>("automaticVersionCheck.enabled") ? NSCellStateValue.On : NSCellStateValue.Off;
        ctrlCheckForUpdates.Enabled = settings.CanUpdateAutomaticVersionCheckEnabled();

        ctrlEnableScreenshots.State = settings.Get<bool>("screenshots.enabled") ? NSCellStateValue.On : NSCellStateValue.Off;
        ctrlEnableScreenshots.Enabled = settings.CanUpdate("screenshots.enabled");

        //loading screenshot settings
        _screenshotSettings = settings.GetTrackingScreenshotsSettings();
        // ActiveWindow selects Values[0] and any other mode selects Values[1]. WindowWillClose
        // maps index 0 back to ActiveWindow and every other index to FullScreen, so the item order
        // in the nib must match.
        cbScreenshotCaptureMode.Select(
            _screenshotSettings.CaptureMode == ScreenCaptureMode.ActiveWindow
                ? cbScreenshotCaptureMode.Values[0]
                : cbScreenshotCaptureMode.Values[1]
        );
        cbScreenshotCaptureMode.Enabled = settings.CanUpdate("tracking.screenshots.settings.captureMode");
        // The startup checkbox is read from AutoStartupService, not from the settings snapshot.
        ctrlStartOnStartup.State = _runAtLoadService.GetRunAtLoad() ? NSCellStateValue.On : NSCellStateValue.Off;
        cbShowAwayViewAfterInactivity.State = settings.GetPrivacyAndNotificationsComingFromAwayNotification() ? NSCellStateValue.On : NSCellStateValue.Off;
        cbShowAwayViewAfterInactivity.Enabled = settings.CanUpdatePrivacyAndNotificationsComingFromAwayNotification();
        // The stored integer is shown as plain text, so 15 appears as "15"; WindowWillClose parses
        // it back.
        txtAwayAfterXMinutesOfInactivity.StringValue = settings.Get<int>("tracking.awayWhenInactiveFor").ToString();
        txtAwayAfterXMinutesOfInactivity.Enabled = settings.CanUpdateAwayWhenInactiveFor();
        cbObserveApplicationPreventSleep.State = settings.PreventIdleIfDisplayOffPrevented() ? NSCellStateValue.On : NSCellStateValue.Off;
        cbObserveApplicationPreventSleep.Enabled = settings.CanUpdatePreventIdleIfDisplayOffPrevented();

        // Settings are saved only through this handler, when the window closes.
        Window.WillClose += WindowWillClose;
    }

    /// <summary>
    /// Hides the base Window property behind a cast to PreferencesView; the cast throws if the
    /// nib's window has another type.
    /// </summary>
    public new PreferencesView Window
    {
        get { return (PreferencesView)base.Window!; }
    }

    private void WindowWillClose(object? sender, EventArgs e)
    {
        // A fresh snapshot is read so the stored screenshots flag can be compared with the
        // checkbox before anything is written.
        var settings = _globalAppSettings.GetSnapshot()!;
        var wasScreenshotsEnabled = settings.Get<bool>("screenshots.enabled");
        var scrState = ctrlEnableScreenshots.State == NSCellStateValue.On;

        // Settings
        using (var updater = _globalAppSettings.GetUpdaterAsync().Result)
        {
            // GetUpdaterAsync().Result blocks the calling thread until the updater is ready. Every
            // change below goes into this one updater and is applied by the single commit at the
            // end.
            updater.Update("automaticVersionCheck.enabled", ctrlCheckForUpdates.State == NSCellStateValue.On, UpdateOptions.Forceful);
            updater.Update("screenshots.enabled", ctrlEnableScreenshots.State == NSCellStateValue.On, UpdateOptions.Forceful);

            // Builds a new settings object that takes only the capture mode from the combo box;
            // every other field is copied from the settings loaded in AwakeFromNib.
            updater.SetTrackingScreenshotsSettings(new TrackerScreenshotSettings(
                cbScreenshotCaptureMode.SelectedIndex == 0
                    ? ScreenCaptureMode.ActiveWindow
                    : ScreenCaptureMode.FullScreen,
                _screenshotSettings.Format,
                _screenshotSettings.Quality,
                _screenshotSettings.ResolutionScale,
                _screenshotSettings.Interval,
                _screenshotSettings.DoNotObserveApplicationChange,
                _screenshotSettings.TooltipDisplay,
                _screenshotSettings.ProcessWhitelist,
                _screenshotSettings.ProcessBlacklist
            ));
            
            updater.SetPrivacyAndNotificationsComingFromAwayNotification(cbShowAwayViewAfterInactivity.State == NSCellStateValue.On);
            updater.SetPreventIdleIfDisplayOffPrevented(cbObserveApplicationPreventSleep.State == NSCellStateValue.On);

            // The away value is saved only if it parses as an integer from 1 to 120. For example,
            // "0", "121" or "abc" keep the stored value, and the user gets no message.
            if (int.TryParse(txtAwayAfterXMinutesOfInactivity.StringValue, out var awayValue) && awayValue > 0 && awayValue <= 120)
            {
                updater.SetAwayWhenInactiveFor(awayValue);
            }
            
            // Server publishing and the local screenshot folder are changed only when the checkbox
            // differs from the stored screenshots flag.
            if (scrState != wasScreenshotsEnabled)
            {
                // If GetServer returns null, no server change is saved.
                var server = settings.GetServer()?.SetPublishScreenshots(scrState);
                if (server != null)
                {
                    updater.SetServer(server);
                }
                
                var scrPath = _screenshotStore.GetRootDirectory();
                // Turning screenshots off deletes the whole screenshot root directory recursively,
                // before the commit runs.
                if (!scrState && System.IO.Directory.Exists(scrPath))
                    System.IO.Directory.Delete(scrPath, true);
            }

            // Wait blocks until the commit finishes; leaving the using block then disposes the
            // updater.
            updater.CommitAsync().Wait();
        }

        // Startup registration and the permission request run after the commit, outside the
        // updater.
        _runAtLoadService.SetRunAtLoad(ctrlStartOnStartup.State == NSCellStateValue.On);
        // Access is requested whenever screenshots are left on, not only when they were just
        // turned on.
        if (ctrlEnableScreenshots.State == NSCellStateValue.On)
            _screenshotsPermissionService.RequestScreenCaptureAccess();

        // The window is hidden, then the window and this controller are disposed, so the
        // controller cannot be shown again after it closes.
        Window.OrderOut(this);
        Window.Dispose();
        Dispose();
    }

    #endregion

    #region Outlets

    /// <summary>
    /// The nib loader connects each control through its outlet property by name, so these names
    /// must match the connections in the PreferencesView nib.
    /// </summary>
    [Outlet]
    private AppKit.NSButton cbObserveApplicationPreventSleep
    {
        get => _cbObserveApplicationPreventSleep;
        set => _cbObserveApplicationPreventSleep = value;
    }

    [Outlet]
    private AppKit.NSComboBox cbScreenshotCaptureMode
    {
        get => _cbScreenshotCaptureMode;
        set => _cbScreenshotCaptureMode = value;
    }

    [Outlet]
    private AppKit.NSButton cbShowAwayViewAfterInactivity
    {
        get => _cbShowAwayViewAfterInactivity;
        set => _cbShowAwayViewAfterInactivity = value;
    }

    [Outlet]
    private AppKit.NSButton ctrlCheckForUpdates
    {
        get => _ctrlCheckForUpdates;
        set => _ctrlCheckForUpdates = value;
    }

    [Outlet]
    private AppKit.NSButton ctrlEnableScreenshots
    {
        get => _ctrlEnableScreenshots;
        set => _ctrlEnableScreenshots = value;
    }

    [Outlet]
    private AppKit.NSButton ctrlStartOnStartup
    {
        get => _ctrlStartOnStartup;
        set => _ctrlStartOnStartup = value;
    }

    [Outlet]
    private AppKit.NSTextField txtAwayAfterXMinutesOfInactivity
    {
        get => _txtAwayAfterXMinutesOfInactivity;
        set => _txtAwayAfterXMinutesOfInactivity = value;
    }

    /// <summary>
    /// Disposes each outlet control that is set and clears its reference, one control at a time.
    /// </summary>
    private void ReleaseDesignerOutlets()
    {
        if (cbScreenshotCaptureMode != null)
        {
            cbScreenshotCaptureMode.Dispose();
            cbScreenshotCaptureMode = null!;
        }

        if (cbShowAwayViewAfterInactivity != null)
        {
            cbShowAwayViewAfterInactivity.Dispose();
            cbShowAwayViewAfterInactivity = null!;
        }

        if (ctrlCheckForUpdates != null)
        {
            ctrlCheckForUpdates.Dispose();
            ctrlCheckForUpdates = null!;
        }

        if (ctrlEnableScreenshots != null)
        {
            ctrlEnableScreenshots.Dispose();
            ctrlEnableScreenshots = null!;
        }

        if (ctrlStartOnStartup != null)
        {
            ctrlStartOnStartup.Dispose();
            ctrlStartOnStartup = null!;
        }

        if (txtAwayAfterXMinutesOfInactivity != null)
        {
            txtAwayAfterXMinutesOfInactivity.Dispose();
            txtAwayAfterXMinutesOfInactivity = null!;
        }

        if (cbObserveApplicationPreventSleep != null)
        {
            cbObserveApplicationPreventSleep.Dispose();
            cbObserveApplicationPreventSleep = null!;
        }
    }

    #endregion
}
