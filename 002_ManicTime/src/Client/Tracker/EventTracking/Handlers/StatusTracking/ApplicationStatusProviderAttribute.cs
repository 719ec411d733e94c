namespace ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;

[AttributeUsage(AttributeTargets.Class)]
public class ApplicationStatusProviderAttribute : Attribute
{
    public ApplicationStatusPriority ApplicationStatusPriority { get; set; }
}
