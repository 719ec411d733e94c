using Autofac;
using ManicTime.Client.Tracker.Mcp;

namespace ManicTime.Mac;

/// <summary>The local web API reads activities through ActivityReader.</summary>
public class TrackerApiModule : Module
{
    protected override void Load(ContainerBuilder builder) =>
        builder.Register<TimelineActivitiesReader>(c =>
        {
            var reader = c.Resolve<ActivityReader>();
            return async (timeline, fromTime, toTime, ct) => await reader.GetActivitiesAsync(timeline, fromTime, toTime, ct);
        });
}
