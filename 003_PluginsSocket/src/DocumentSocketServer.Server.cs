using System.Net;
using Oblatix.ManicTime.Shared.Logging;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        /// <summary>The browser extensions try these loopback ports in turn; the server takes the first free one and keeps it.</summary>
        public const int FirstPort = 51880, PortCount = 10;
        private static readonly object ServerLock = new();

        /// <summary>
        /// The cache key of a process: its file name in upper case (the keys of _mapProcessNames).
        /// </summary>
        public static string GetProcessName(string processName)
        {
            return Path.GetFileName(processName)?.ToUpperInvariant();
        }

        /// <summary>Starts the WebSocket server when it is not listening (at first, and from the timer after it stopped).</summary>
        private void EnsureServerRunning()
        {
            lock (ServerLock)
            {
                if (_server?.IsListening == true) return;
                foreach (var candidate in port != 0 ? [port] : Enumerable.Range(FirstPort, PortCount))
                {
                    var server = new WebSocketServer(IPAddress.Loopback, candidate, false);
                    server.AddWebSocketService<DocumentExtension>("/");
                    try
                    {
                        server.Start();
                    }
                    catch (InvalidOperationException ex)
                    {
                        ApplicationLog.WriteInfo($"Document socket server: port {candidate}: {ex.GetBaseException().Message}");
                        continue;
                    }
                    _server = server;
                    port = candidate;
                    ApplicationLog.WriteInfo($"Document socket server listening on ws://127.0.0.1:{port}/");
                    return;
                }
                ApplicationLog.WriteError("Document socket server: no free port");
            }
        }
    }
}
