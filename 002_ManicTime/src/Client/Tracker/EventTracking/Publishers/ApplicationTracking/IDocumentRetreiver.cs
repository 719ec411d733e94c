namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

public interface IDocumentRetreiver
{
    DocumentInfo? GetDocument(ApplicationInfo application);
}
