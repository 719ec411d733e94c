namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

public static class ApplicationTracker
{
    public const string WINDOW_DOCUMENT_PREFIX = "Window:";
    public const string WEB_PAGE_PREFIX = "WebPage:";
    public const string FILE_PREFIX = "File:";
    public const string DIRECTORY_PREFIX = "Directory:";
}
