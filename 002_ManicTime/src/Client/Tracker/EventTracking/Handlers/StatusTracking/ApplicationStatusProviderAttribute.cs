namespace ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;

[AttributeUsage(AttributeTargets.Class)]
public partial class ApplicationStatusProviderAttribute : Attribute
{
}
