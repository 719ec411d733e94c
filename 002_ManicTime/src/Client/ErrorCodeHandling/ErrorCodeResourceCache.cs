using System.Resources;
using ManicTime.Client.Licensing;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.ErrorCodeHandling;

/// <summary>
/// The help texts of known error codes, read once from ErrorCodes.json (embedded through ErrorCodes.resx). A help page is
/// the entry's helpPath under the "errorCodes.helpUrl" address; without that setting there is no Learn more link.
/// </summary>
public class ErrorCodeResourceCache(GlobalAppSettings appSettings)
{
    public const string HelpUrlKey = "errorCodes.helpUrl";

    private static readonly Lazy<List<Entry>> Entries = new(() =>
    {
        var json = new ResourceManager("Oblatix.ManicTime.Shared.Client.ErrorCodeHandling.ErrorCodes", typeof(ErrorCodeResourceCache).Assembly).GetString("ErrorCodes");
        return JsonConvert.DeserializeObject<List<Entry>>(json!)!;
    });

    /// <summary>The help for the code in the language (else English); null for an unknown code.</summary>
    public ErrorCodeResource? GetHelp(ErrorCodeFilter filter, string language)
    {
        var entry = Entries.Value.FirstOrDefault(e => e.Code == filter.ErrorCode &&
            (e.LicenseTypes == null || filter.LicenseType is { } t && e.LicenseTypes.Contains(t)));
        if (entry == null || !(entry.Message.TryGetValue(language, out var message) || entry.Message.TryGetValue("en", out message)))
            return null;
        var helpUrl = appSettings.GetSnapshot().Get(HelpUrlKey);
        return new ErrorCodeResource
        {
            Message = message,
            HelpUrl = helpUrl == null || entry.HelpPath == null ? null : helpUrl.TrimEnd('/') + "/" + entry.HelpPath
        };
    }

    private class Entry
    {
        public string Code { get; set; }
        public LicenseType[]? LicenseTypes { get; set; }
        public Dictionary<string, string> Message { get; set; }
        public string? HelpPath { get; set; }
    }
}
