namespace Oblatix.ManicTime.Shared.Reporting;

public class ReportGroupList
{
    public int GroupListId { get; init; }
    public string Name { get; init; }
    public int[] GroupIds { get; init; } = [];
}
