namespace Oblatix.ManicTime.Shared.Reporting;

public class GetGroupsQuery
{
    private GetGroupsQuery(string publishKey, int[] groupIds)
    {
        PublishKey = publishKey;
        GroupIds = groupIds;
    }

    public string PublishKey { get; }
    public int[] GroupIds { get; }

    public static GetGroupsQuery ByGroupIds(string publishKey, int[] groupIds) => new(publishKey, groupIds);
}
