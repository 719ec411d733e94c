namespace ManicTime.Client.Tracker.VersionCheck;

public class VersionChecker
{
    /// <summary>The newer version found by the last check; null until one is found.</summary>
    public VersionDetails? NewVersionDetails { get; private set; }

    public IObservable<VersionDetails?> ObserveVersionUpdateAvailability() => throw new NotImplementedException("issue 5");
}
