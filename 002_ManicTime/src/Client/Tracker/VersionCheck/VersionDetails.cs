namespace ManicTime.Client.Tracker.VersionCheck;

/// <summary>
/// The version-check response; Version must parse as a System.Version to count.
/// </summary>
public class VersionDetails
{
    public string Version { get; set; }
    public string DownloadUrl { get; set; }
}
