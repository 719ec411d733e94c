/*
 * Holds four lookups keyed by int: activities, groups, group lists and folders. Each starts as an
 * empty Dictionary; the properties are get-only, but callers fill the dictionaries themselves.
 */
using System.Collections.Generic;
using Oblatix.ManicTime.Shared.Reporting;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;

namespace ManicTime.Mac
{
    public class ActivityReaderResult
    {
        public IDictionary<int, ActivityReportActivity> Activities { get; } = new Dictionary<int, ActivityReportActivity>();

        public IDictionary<int, ReportGroup> Groups { get; } = new Dictionary<int, ReportGroup>();

        public IDictionary<int, ReportGroupList> GroupLists { get; } = new Dictionary<int, ReportGroupList>();

        public IDictionary<int, ReportFolder> Folders { get; } = new Dictionary<int, ReportFolder>();
    }
}
