using System.Net.ServerSentEvents;
using System.Runtime.CompilerServices;
using System.Threading.Channels;

namespace Oblatix.ManicTime.Shared.UiHandlers.Shared.Services;

/// <summary>The clients connected to the server-sent events endpoint; each gets every message sent, named by its type.</summary>
public class SseConnectionManager : ISseSender
{
    private readonly List<Channel<object>> _connections = [];

    public int ConnectionCount
    {
        get { lock (_connections) return _connections.Count; }
    }

    public async IAsyncEnumerable<SseItem<object>> ConnectAsync([EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // The channel is unbounded, so a slow client never blocks Send, but its queue can grow.
        var channel = Channel.CreateUnbounded<object>();
        lock (_connections) _connections.Add(channel);
        try
        {
            await foreach (var message in channel.Reader.ReadAllAsync(cancellationToken).ConfigureAwait(false))
                yield return new SseItem<object>(message, message.GetType().Name);
        }
        finally
        {
            // Runs when the client disconnects or enumeration is cancelled, so Send stops writing
            // to this channel.
            lock (_connections) _connections.Remove(channel);
        }
    }

    public void Send(object message)
    {
        lock (_connections)
            foreach (var connection in _connections)
                connection.Writer.TryWrite(message);
    }

    public async Task WaitUntilNoConnectionsAsync(CancellationToken cancellationToken)
    {
        // Polls every 50 ms and throws when cancelled.
        while (ConnectionCount > 0)
            await Task.Delay(50, cancellationToken).ConfigureAwait(false);
    }
}
