namespace Oblatix.ManicTime.Shared.AsyncHelpers;

public class AsyncLock
{
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    /// <summary>Returns the held lock, or null when it was not acquired within the timeout.</summary>
    public async Task<IDisposable> TryLockAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        return await _semaphore.WaitAsync(timeout, cancellationToken).ConfigureAwait(false)
            ? new Disposable(() => _semaphore.Release())
            : null;
    }
}
