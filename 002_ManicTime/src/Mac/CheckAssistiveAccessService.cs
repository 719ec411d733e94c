/*
 * Logs whether the process has macOS accessibility trust on every start. It then asks the user for
 * that trust by opening the assistive-access window on the main-thread context. The window is
 * skipped when the "tracking.dontShowAccessibilityView" setting is set, when the tray icon is
 * hidden, or when trust is already granted. Every path returns Success, and the window is opened
 * later without being awaited.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Settings;
using ManicTime.Mac.AssistiveView;

namespace ManicTime.Mac;

internal class CheckAssistiveAccessService: IStartupService
{
    private readonly SynchronizationContext _synchronizationContext;
    private readonly GlobalAppSettings _globalAppSettings;
    /// <summary>
    /// Lazy defers building the controller until the posted callback needs it, so nothing is built
    /// when any guard returns early.
    /// </summary>
    private Lazy<AssistiveViewController> _assistiveViewController;

    public CheckAssistiveAccessService(
        SynchronizationContext mainThreadContext,
        Lazy<AssistiveViewController> assistiveViewController,
        GlobalAppSettings globalAppSettings)
    {
        _synchronizationContext = mainThreadContext;
        _assistiveViewController = assistiveViewController;
        _globalAppSettings = globalAppSettings;
    }

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        var snapshot = _globalAppSettings.GetSnapshot();
        ApplicationLog.WriteInfo($"Accessibility permission: {NativeFunctions.IsProcessTrustedWithOptions()}");

        if (snapshot.Get<bool>("tracking.dontShowAccessibilityView"))
        {
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        if (!snapshot.GetPrivacyAndNotificationsShowTrayIcon())
        {
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        if (NativeFunctions.IsProcessTrustedWithOptions())
        {
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        // Post queues the AppKit window work onto the main thread and returns at once. The catch
        // keeps a failure inside the callback from escaping into the run loop.
        _synchronizationContext.Post(_ => 
        {
            try
            {
                WindowHelper.OpenTopWindowInOrder(_assistiveViewController.Value);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }, null);
        // Success does not mean the window was shown or that permission was granted.
        return Task.FromResult(StartupServiceStartResult.Success);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(true);
    }
}
