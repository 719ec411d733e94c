namespace ManicTime.Client.Web.Localization;

/// <summary>The web client's texts, in English only.</summary>
public class HardcodedWebClientTranslation
{
    public static HardcodedWebClientTranslation Instance { get; } = new();

    private HardcodedWebClientTranslation()
    {
    }

    public string DataSentAgo(DateTimeOffset? time, DateTimeOffset now) => time == null ? "Not sent yet" : "Sent " + Ago(now - time.Value);

    public string TagsSyncedAgo(DateTimeOffset? time, DateTimeOffset now) => time == null ? "Not synced yet" : "Synced " + Ago(now - time.Value);

    /// <summary>
    /// Whole units, rounded down: 90 seconds is "1 min ago", 36 hours "1 days ago". A negative span
    /// reads "just now".
    /// </summary>
    private static string Ago(TimeSpan t) =>
        t.TotalMinutes < 1 ? "just now"
        : t.TotalHours < 1 ? $"{(int)t.TotalMinutes} min ago"
        : t.TotalDays < 1 ? $"{(int)t.TotalHours} h ago"
        : $"{(int)t.TotalDays} days ago";
}
