namespace Plugins.Socket
{
    public class BrowserMessage
    {
        public string? ProcessName { get; set; }
        public int? ProcessId { get; set; }
        public string? Title { get; set; }
        public bool? IsPrivate { get; set; }
        public string? Url { get; set; }
        public string? DocumentType { get; set; }
        public string? Document { get; set; }
        public string? DocumentName { get; set; }
        public string? DocumentGroup { get; set; }
    }
}
