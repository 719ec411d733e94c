namespace Oblatix.ManicTime.Shared.Helpers;

public static partial class GetGroupsQuery
{
}
