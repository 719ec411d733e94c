using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Timelines;

namespace ManicTime.Client.DataExport;

public interface ITimelineService
{
    Task<IReadOnlyList<Timeline>> GetTimelinesAsync(CancellationToken cancellationToken);
}
