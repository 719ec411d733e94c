namespace Oblatix.ManicTime.Shared.Reporting.ActivityReport;

public class ActivityReportActivity
{
    public int ActivityId { get; init; }
    public string Name { get; init; }
    public DateTimeOffset StartTime { get; init; }
    public DateTimeOffset EndTime { get; init; }
    public int? GroupId { get; init; }
    public int? GroupListId { get; init; }
}
