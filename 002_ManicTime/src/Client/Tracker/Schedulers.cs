namespace ManicTime.Client.Tracker;

public static partial class Schedulers
{
}
