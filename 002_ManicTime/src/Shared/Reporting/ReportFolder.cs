namespace Oblatix.ManicTime.Shared.Reporting;

public class ReportFolder
{
    public int FolderId { get; init; }
}
