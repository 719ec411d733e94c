/*
 * Requests screen-capture permission once at startup. The request is posted to the synchronization
 * context, and any exception from it is logged rather than thrown. StartAsync returns Success
 * immediately, without waiting for the request or its outcome, and StopAsync does nothing.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Settings;
using ManicTime.Mac.Screenshots;

namespace ManicTime.Mac;

public class CheckScreenshotPermissionsStartupService: IStartupService
{
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly SynchronizationContext _synchronizationContext;
    private readonly ScreenshotPermissionService _screenshotPermissionService;

    public CheckScreenshotPermissionsStartupService(
        GlobalAppSettings globalAppSettings,
        SynchronizationContext synchronizationContext,
        ScreenshotPermissionService screenshotPermissionService)
    {
        _globalAppSettings = globalAppSettings;
        _synchronizationContext = synchronizationContext;
        _screenshotPermissionService = screenshotPermissionService;
    }

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        // The request is queued onto the context instead of running inline on the startup caller's
        // thread.
        _synchronizationContext.Post(_ =>  
        {
            try
            {
                _screenshotPermissionService.RequestScreenCaptureAccess();
            }
            catch (System.Exception exception)
            {
                ApplicationLog.WriteError(exception);
            }
        }, null);
            
        // Success is returned even when the posted request later fails.
        return Task.FromResult(StartupServiceStartResult.Success);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(true);
    }
}
