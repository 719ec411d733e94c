using ManicTime.Client.Tracker.EventTracking.Events;

namespace ManicTime.Client.Tracker.TimelineCommandGenerators.TimelineFactories;

/// <summary>Colour and icons of an application's group.</summary>
public abstract class ApplicationGroupValueProvider
{
    public abstract int Color(ApplicationChanged applicationChanged);

    public abstract byte[] Icon16(ApplicationChanged applicationChanged);

    public abstract byte[] Icon32(ApplicationChanged applicationChanged);

    /// <summary>The application's own path: the bundle (".app") that holds the process, else the process path.</summary>
    protected string FullPath(ApplicationChanged applicationChanged)
    {
        var path = applicationChanged.ProcessPath;
        var bundle = path?.IndexOf(".app/", StringComparison.OrdinalIgnoreCase) ?? -1;
        return bundle < 0 ? path : path[..(bundle + 4)];
    }
}
