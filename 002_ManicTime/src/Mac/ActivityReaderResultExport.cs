/*
 * Builds the header and the data rows of an activity export table. Each row's values are in the
 * same order as the header's five columns.
 */
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;

namespace ManicTime.Mac;

public class ActivityReaderResultExport
{
    public static string[] CreateExportHeader() =>
        [
            "Name",
            "Start",
            "End",
            "Duration",
            "Process"
        ];

    /// <summary>
    /// The duration is EndTime minus StartTime, so 09:00 to 09:30 gives 30 minutes. The groupTitle
    /// value fills the "Process" column.
    /// </summary>
    public static object[] CreateExportLine(ActivityReportActivity activity, string groupTitle)
    {
        var formatter = new ExportTableGeneratorFormatter();

        return
        [
            formatter.GetStringValue(activity.Name),
            formatter.FormatAsDateTime(activity.StartTime),
            formatter.FormatAsDateTime(activity.EndTime),
            formatter.FormatAsDuration(activity.EndTime - activity.StartTime),
            formatter.GetStringValue(groupTitle)
        ];
    }
}
