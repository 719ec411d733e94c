namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

public partial interface IDocumentRetreiver
{
}
