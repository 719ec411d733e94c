namespace ManicTime.Client.Tracker.Synchronization;

public interface IServerCompleteSynchronizationService
{
    Task SynchronizeServerAsync(string serverId, CancellationToken cancellationToken);
}
