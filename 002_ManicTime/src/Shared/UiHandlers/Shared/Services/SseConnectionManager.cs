namespace Oblatix.ManicTime.Shared.UiHandlers.Shared.Services;

public class SseConnectionManager
{
    public Task WaitUntilNoConnectionsAsync(CancellationToken cancellationToken) => throw new NotImplementedException("issue 6");
}
