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
        // Loaded while the container is built on the main thread: AppKit's icon work is sent back to it.
        builder.RegisterType<MacApplicationGroupValueProvider>().As<ApplicationGroupValueProvider>()
            .WithParameter(TypedParameter.From(SynchronizationContext.Current!)).SingleInstance();
        builder.RegisterType<MacActiveApplicationSource>().As<IActiveApplicationSource>().SingleInstance();
    }
}
