namespace Oblatix.ManicTime.Shared.Reporting.ActivityReport;

public interface IActivityReportDatabase
{
    /// <summary>The activities of each timeline (by publish key) that overlap the range.</summary>
    Task<IReadOnlyDictionary<string, IReadOnlyList<ActivityReportActivity>>> GetActivitiesAsync(
        IReadOnlyCollection<string> publishKeys, DateTime fromTime, DateTime toTime, CancellationToken cancellationToken);

    IEntityReportDatabase EntityReportDatabase { get; }
}
