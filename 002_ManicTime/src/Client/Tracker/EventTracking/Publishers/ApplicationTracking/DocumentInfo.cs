namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

public class DocumentInfo
{
    public string Name { get; set; }
    public string Document { get; set; }
    public string DocumentType { get; set; }
    public string? DocumentGroup { get; set; }
}
