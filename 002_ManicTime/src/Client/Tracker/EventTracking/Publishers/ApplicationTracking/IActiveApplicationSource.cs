using ManicTime.Client.Tracker.EventTracking.Events;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

/// <summary>The application in front (the platform plug-in's source); null when none is.</summary>
public interface IActiveApplicationSource
{
    ApplicationChanged? GetActiveApplication();
}
