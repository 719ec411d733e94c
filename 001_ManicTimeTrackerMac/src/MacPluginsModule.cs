using Autofac;
using ManicTimeTracker.Mac;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.TimelineCommandGenerators.TimelineFactories;

namespace Plugins.Mac;

/// <summary>The macOS tracker sources: the frontmost application (AppKit), and application colours and icons on the main thread.</summary>
public class MacPluginsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Takes the core's main-thread SynchronizationContext: AppKit's icon work is sent to it.
        builder.RegisterType<MacApplicationGroupValueProvider>().As<ApplicationGroupValueProvider>().SingleInstance();
        builder.RegisterType<MacActiveApplicationSource>().As<IActiveApplicationSource>().SingleInstance();
    }
}
