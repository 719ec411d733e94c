namespace ManicTime.Client.Tracker.VersionCheck;

public partial class VersionChecker
{
}
