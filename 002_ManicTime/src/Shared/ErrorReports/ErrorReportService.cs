using System.Text;
using ManicTime.Client;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.AppSettings;
using IHttpMessageHandlerFactory = Oblatix.ManicTime.Shared.Http.HttpRequestSending.IHttpMessageHandlerFactory;

namespace Oblatix.ManicTime.Shared.ErrorReports;

/// <summary>Sends an error report as JSON (POST) to the "errorReports.url" address.</summary>
public class ErrorReportService(GlobalAppSettings? appSettings = null, IHttpMessageHandlerFactory? handlerFactory = null)
{
    public const string UrlKey = "errorReports.url";

    public async Task SaveAsync(ExceptionInfo exceptionInfo, string clientVersion, string email, string comment, string licenseString, CancellationToken cancellationToken)
    {
        // Throws before any request is made when there are no settings or no address is set.
        var url = appSettings?.GetSnapshot().Get(UrlKey) ?? throw new InvalidOperationException($"No error-report address is set ({UrlKey}).");
        var report = new { clientVersion, email, comment, license = licenseString, os = Environment.OSVersion.ToString(), exception = exceptionInfo };
        // A given factory gets no credentials. Without a factory, a plain HttpClientHandler is
        // used.
        using var client = new HttpClient(handlerFactory?.Create(null, url) ?? new HttpClientHandler());
        using var content = new StringContent(JsonConvert.SerializeObject(report), Encoding.UTF8, "application/json");
        using var response = await client.PostAsync(url, content, cancellationToken).ConfigureAwait(false);
        // A non-success status throws HttpRequestException, so the caller can tell that the report
        // was not saved.
        response.EnsureSuccessStatusCode();
    }
}
