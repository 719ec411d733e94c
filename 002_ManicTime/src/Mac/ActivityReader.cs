/*
 * Gathers everything needed to show one timeline's activities over a time range into a single
 * result keyed by id. It loads the activities first, then the group lists they reference, then the
 * groups, and finally the folders of those groups. Each stage reads ids from what earlier stages
 * stored, so the order of the stages must stay as it is. Cancellation is checked before each
 * stage.
 */
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Reporting;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;
using Oblatix.ManicTime.Shared.Timelines;

namespace ManicTime.Mac;

public class ActivityReader(IActivityReportDatabase activityReportDatabase)
{
    private readonly IActivityReportDatabase _activityReportDatabase = activityReportDatabase;

    public async Task<ActivityReaderResult> GetActivitiesAsync(Timeline timeline, DateTime fromTime, DateTime toTime, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var res = new ActivityReaderResult();

        // The database is asked about one timeline only, so the per-timeline lookup yields null
        // when nothing came back for this key.
        var activities = (await _activityReportDatabase.GetActivitiesAsync(
                [timeline.PublishKey],
                fromTime,
                toTime,
                cancellationToken)
            .ConfigureAwait(false))
            .GetValueOrDefault(timeline.PublishKey);

        // The null check lets an empty lookup fall through with no activities; every later stage
        // then finds no ids and skips its query.
        activities?.Each(a => res.Activities.Add(a.ActivityId, a));

        cancellationToken.ThrowIfCancellationRequested();
        var groupListIds = res.Activities.Values
            .Where(a => a.GroupListId != null)
            .Select(a => a.GroupListId!.Value)
            .Distinct()
            .ToArray();
        // Each stage queries only when it has ids to ask for.
        if (groupListIds.Any())
            (await _activityReportDatabase.EntityReportDatabase.GetGroupListsAsync(timeline.PublishKey, groupListIds, cancellationToken).ConfigureAwait(false)).Each(a => res.GroupLists.Add(a.GroupListId, a));


        cancellationToken.ThrowIfCancellationRequested();
        // Group ids come from the activities and from the members of the group lists loaded above.
        // For example, an activity in group 5 and a list holding groups 5 and 7 give {5, 7}.
        var groupIds = res.Activities.Values
            .Where(a => a.GroupId != null)
            .Select(a => a.GroupId!.Value)
            .Union(res.GroupLists.Values.SelectMany(a => a.GroupIds))
            .Distinct()
            .ToArray();

        if (groupIds.Any())
            await _activityReportDatabase
                .EntityReportDatabase
                .GetGroupsAsync(
                    GetGroupsQuery.ByGroupIds(timeline.PublishKey, groupIds),
                    cancellationToken)
                .EachAsync(a => res.Groups.Add(a.GroupId, a),
                    cancellationToken)
                .ConfigureAwait(false);

        cancellationToken.ThrowIfCancellationRequested();
        // Folder ids are taken only from the groups, so this stage has to run after the groups are
        // loaded.
        var folderIds = res.Groups.Values
            .Where(a => a.FolderId != null)
            .Select(a => a.FolderId!.Value)
            .Distinct()
            .ToArray();
        if (folderIds.Any())
            (await _activityReportDatabase.EntityReportDatabase.GetFoldersAsync(timeline.PublishKey, folderIds, cancellationToken).ConfigureAwait(false)).Each(a => res.Folders.Add(a.FolderId, a));


        return res;
    }
}
