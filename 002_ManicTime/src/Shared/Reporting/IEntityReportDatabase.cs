namespace Oblatix.ManicTime.Shared.Reporting;

public interface IEntityReportDatabase
{
    Task<IReadOnlyList<ReportGroupList>> GetGroupListsAsync(string publishKey, int[] groupListIds, CancellationToken cancellationToken);

    IAsyncEnumerable<ReportGroup> GetGroupsAsync(GetGroupsQuery query, CancellationToken cancellationToken);

    Task<IReadOnlyList<ReportFolder>> GetFoldersAsync(string publishKey, int[] folderIds, CancellationToken cancellationToken);
}
