namespace Oblatix.ManicTime.Shared.AsyncHelpers;

public static class WaitHandleExtensions
{
    /// <summary>True when the handle was signalled, false on timeout.</summary>
    public static async Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout, CancellationToken cancellationToken)
    {
        // Continuations run off the thread-pool wait callback, so awaiting code never blocks it.
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        var registration = ThreadPool.RegisterWaitForSingleObject(handle, (_, timedOut) => tcs.TrySetResult(!timedOut), null, timeout, true);
        try
        {
            using (cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken)))
                return await tcs.Task.ConfigureAwait(false);
        }
        finally
        {
            // Runs on every exit, including cancellation, so the pool wait is never left
            // registered.
            registration.Unregister(null);
        }
    }
}
