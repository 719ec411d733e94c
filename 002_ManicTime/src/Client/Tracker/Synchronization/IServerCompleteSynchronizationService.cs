namespace ManicTime.Client.Tracker.Synchronization;

public partial interface IServerCompleteSynchronizationService
{
}
