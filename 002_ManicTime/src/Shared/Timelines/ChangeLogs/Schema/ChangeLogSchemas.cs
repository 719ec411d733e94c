namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

public static class ChangeLogSchemas
{
    public static TimelineSchema Tag { get; } = new("ManicTime/Tags");
    public static TimelineSchema ComputerUsage { get; } = new("ManicTime/ComputerUsage");
    public static TimelineSchema Application { get; } = new("ManicTime/Applications");
    public static TimelineSchema Document { get; } = new("ManicTime/Documents");

    /// <summary>
    /// Static initializers run in text order, so the schema properties above are set before this
    /// dictionary reads them. Moved above them, it would throw.
    /// </summary>
    private static readonly Dictionary<string, string> DisplayNames = new(StringComparer.OrdinalIgnoreCase)
    {
        [Tag.Type.Name] = "Tags",
        [ComputerUsage.Type.Name] = "Computer usage",
        [Application.Type.Name] = "Applications",
        [Document.Type.Name] = "Documents",
    };

    /// <summary>The display name of a known schema, otherwise null.</summary>
    public static string GetDisplayName(string schemaName) => DisplayNames.GetValueOrDefault(schemaName);
}
