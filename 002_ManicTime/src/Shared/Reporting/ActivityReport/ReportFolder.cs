namespace Oblatix.ManicTime.Shared.Reporting.ActivityReport;

public partial class ReportFolder
{
}
