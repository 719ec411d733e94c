namespace ManicTime.Client.DataExport;

public partial interface ITimelineService
{
}
