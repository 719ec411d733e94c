namespace Oblatix.ManicTime.Shared.ErrorReports;

public partial class ErrorReportService
{
}
