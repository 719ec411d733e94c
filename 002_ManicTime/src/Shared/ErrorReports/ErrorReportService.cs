using ManicTime.Client;

namespace Oblatix.ManicTime.Shared.ErrorReports;

public class ErrorReportService
{
    public Task SaveAsync(ExceptionInfo exceptionInfo, string clientVersion, string email, string comment, string licenseString, CancellationToken cancellationToken) =>
        throw new NotImplementedException("issue 5");
}
