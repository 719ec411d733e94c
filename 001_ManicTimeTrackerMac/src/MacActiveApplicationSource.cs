using AppKit;
using ManicTime.Client.Tracker.EventTracking.Events;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Mac;

/// <summary>The frontmost application from NSWorkspace (the window title needs accessibility, which this source does not use).</summary>
public class MacActiveApplicationSource : IActiveApplicationSource
{
    public ApplicationChanged? GetActiveApplication()
    {
        var application = NSWorkspace.SharedWorkspace.FrontmostApplication;
        return application == null ? null : new ApplicationChanged
        {
            ProcessName = application.LocalizedName,
            ProcessPath = application.ExecutableUrl?.Path,
            ProcessId = application.ProcessIdentifier,
        };
    }
}
