using Autofac;
using ManicTimeTracker.Mac;
using ManicTime.Client.Tracker.TimelineCommandGenerators.TimelineFactories;

namespace Plugins.Mac;

/// <summary>The macOS tracker sources (the application source itself comes with issue 4).</summary>
public class MacPluginsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<MacApplicationGroupValueProvider>().As<ApplicationGroupValueProvider>().SingleInstance();
    }
}
