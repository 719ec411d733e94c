using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
    public class SocketDocumentRetreiver : IDocumentRetreiver
    {
        private readonly DocumentSocketServer server;

        public SocketDocumentRetreiver()
        {
            this.server = new DocumentSocketServer();
        }
        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            return DocumentSocketServer.GetDocument(application.ProcessPath, application.ProcessId);
        }
    }
}
