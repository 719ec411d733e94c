using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared;

public static class SharedExtensions
{
    public static void Forget(this Task task) =>
        task.ContinueWith(t => ApplicationLog.WriteError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);

    public static T MustNotBeNull<T>(this T value, string name = null)
    {
        if (value is null)
            throw new ArgumentNullException(name);
        return value;
    }

    public static void SafeSet(this EventWaitHandle handle)
    {
        // A handle that is already disposed is ignored, so late signals after shutdown do not
        // throw.
        try { handle.Set(); }
        catch (ObjectDisposedException) { }
    }

    public static IDisposable SafeSubscribe<T>(this IObservable<T> source, Action<T> onNext) =>
        source.Subscribe(
            x =>
            {
                // A throwing onNext is logged and the subscription stays alive. An OnError from
                // the source is logged too.
                try { onNext(x); }
                catch (Exception e) { ApplicationLog.WriteError(e); }
            },
            ApplicationLog.WriteError);
}
