namespace Oblatix.ManicTime.Shared.Reporting;

public class ReportGroup
{
    public int GroupId { get; init; }
    public string Name { get; init; }
    public int? FolderId { get; init; }
}
