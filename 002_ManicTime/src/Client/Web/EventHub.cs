using System.Reactive.Subjects;
using Oblatix.ManicTime.Shared.Logging;

namespace ManicTime.Client.Web;

/// <summary>The app's event of type T: published through IObserver&lt;T&gt;, received through IObservable&lt;T&gt;; one per type.</summary>
public sealed class EventHub<T> : IObservable<T>, IObserver<T>
{
    private readonly Subject<T> _subject = new();

    public IDisposable Subscribe(IObserver<T> observer) => _subject.Subscribe(observer);

    public void OnNext(T value) => _subject.OnNext(value);

    // A publisher's error or end does not end the event for the others.
    public void OnError(Exception error) => ApplicationLog.WriteError(error);

    public void OnCompleted()
    {
    }
}
