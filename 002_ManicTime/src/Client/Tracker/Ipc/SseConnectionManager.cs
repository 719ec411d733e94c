namespace ManicTime.Client.Tracker.Ipc;

public class SseConnectionManager
{
    public Task WaitUntilNoConnectionsAsync(CancellationToken cancellationToken) => throw new NotImplementedException("issue 6");
}
