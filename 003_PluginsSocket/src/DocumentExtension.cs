using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
    public class DocumentExtension : WebSocketBehavior
    {
        public DocumentExtension()
        {
            IgnoreExtensions = true;
        }
        protected override void OnMessage(MessageEventArgs e) { 
            var message = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);
            if (!message.ProcessId.HasValue)
            {
                var lookupname = DocumentSocketServer.GetProcessName(message.ProcessName);
                DocumentSocketServer.DocumentCacheByProcessName[lookupname] = message;
            }
            else
            {
                DocumentSocketServer.DocumentCacheById[message.ProcessId.Value] = message;
            }
        }

        protected override void OnOpen()
        {
            
        }
        protected override void OnClose(CloseEventArgs e) {
        }

        protected override void OnError(WebSocketSharp.ErrorEventArgs e) {
        }
    }
}
