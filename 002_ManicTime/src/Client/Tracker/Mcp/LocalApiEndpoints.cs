using ManicTime.Client.DataExport;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Oblatix.ManicTime.Shared.Timelines;

namespace ManicTime.Client.Tracker.Mcp;

/// <summary>Reads a timeline's activities between two times, with the groups, group lists and folders they reference (the app's ActivityReader).</summary>
public delegate Task<object> TimelineActivitiesReader(Timeline timeline, DateTime fromTime, DateTime toTime, CancellationToken cancellationToken);

/// <summary>The tracker's local web API on its unix socket, read by MCP mode.</summary>
public static class LocalApiEndpoints
{
    public static IEndpointRouteBuilder MapTrackerApi(this IEndpointRouteBuilder app)
    {
        app.MapGet("/api/timelines", ([FromServices] ITimelineService timelines, CancellationToken ct) => timelines.GetTimelinesAsync(ct));
        app.MapGet("/api/timelines/{publishKey}/activities", async (string publishKey, DateTime from, DateTime to,
            [FromServices] ITimelineService timelines, [FromServices] TimelineActivitiesReader reader, CancellationToken ct) =>
        {
            var timeline = (await timelines.GetTimelinesAsync(ct)).FirstOrDefault(t => t.PublishKey == publishKey);
            return timeline == null
                ? Results.NotFound($"No timeline has the publish key {publishKey}.")
                : Results.Ok(await reader(timeline, from, to, ct));
        });
        return app;
    }
}
