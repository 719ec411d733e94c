namespace ManicTime.Client.ServerStatus;

public class ServerStatusViewItem
{
    public SyncStatusViewItem DataSync { get; set; }
    public SyncStatusViewItem TagSync { get; set; }

    /// <summary>
    /// DataSync and TagSync must both be set before this is called.
    /// </summary>
    public bool IsSynchronizing() => DataSync.InProgress || TagSync.InProgress;
}

public class SyncStatusViewItem
{
    public bool InProgress { get; set; }
    public string SentAgoText { get; set; }
    public Exception? Error { get; set; }
}
