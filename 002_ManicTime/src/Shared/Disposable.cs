namespace Oblatix.ManicTime.Shared;

public sealed class Disposable(Action dispose) : IDisposable
{
    private Action _dispose = dispose;

    /// <summary>
    /// Only the first Dispose runs the action, even when several threads call it at once.
    /// </summary>
    public void Dispose() => Interlocked.Exchange(ref _dispose, null)?.Invoke();
}
