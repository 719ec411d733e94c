/*
 * Tells connected SSE clients that the tracker is stopping, then gives them a short time to
 * disconnect. StartAsync does nothing. StopAsync sends the event and waits until no SSE
 * connections remain, stopping after one second or when the caller cancels. Both timeout and
 * errors are logged instead of thrown, so shutdown continues either way.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Ipc;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.UiHandlers.Shared.Services;
using ManicTime.Client.Tracker.Ipc;
using Microsoft.Extensions.Logging;

namespace ManicTime.Mac;

public class TrackerStoppingNotificationStartupService: IStartupService
{
    private readonly ISseSender _sseSender;
    private readonly SseConnectionManager _sseConnectionManager;
    private readonly ILogger<TrackerStoppingNotificationStartupService> _logger;
    /// <summary>
    /// This is the longest the stop sequence waits for clients to close their connections.
    /// </summary>
    private static readonly TimeSpan DisconnectTimeout = TimeSpan.FromSeconds(1);

    public TrackerStoppingNotificationStartupService(
        ISseSender sseSender,
        SseConnectionManager sseConnectionManager,
        ILogger<TrackerStoppingNotificationStartupService> logger)
    {
        _sseSender = sseSender;
        _sseConnectionManager = sseConnectionManager;
        _logger = logger;
    }

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(StartupServiceStartResult.Success);
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        try
        {
            // The event is sent before the wait, so clients receive the notice that prompts them
            // to disconnect.
            _sseSender.Send(new TrackerStoppingEvent());
            
            // Wait for the client to disconnect
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The linked source cancels at the first of two triggers: the caller's token or the
            // timeout.
            cts.CancelAfter(DisconnectTimeout);
            await _sseConnectionManager.WaitUntilNoConnectionsAsync(cts.Token);
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("Timed out waiting for client to disconnect after TrackerStoppingEvent");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error broadcasting tracker stopping message");
        }
    }
}
