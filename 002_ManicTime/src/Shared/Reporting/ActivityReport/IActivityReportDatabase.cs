namespace Oblatix.ManicTime.Shared.Reporting.ActivityReport;

public partial interface IActivityReportDatabase
{
}
