using Finkit.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Helpers;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Windows;
using WebSocketSharp.Server;
using WebSocketSharp;
using System.Threading;
using System.Timers;


namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        private int port;
        public static readonly Dictionary<string, string> _mapProcessNames = new Dictionary<string, string>
        {
            ["THUNDERBIRD.EXE"] = "Thunderbird",
            ["THUNDERBIRD"] = "Thunderbird",
            ["ANYDESK.EXE"] = "AnyDesk",
            ["ANYDESK"] = "AnyDesk",
            ["ZOOM.exe"] = "Zoom",
            ["ZOOM"] = "Zoom",
            ["CODE.EXE"] = "Visual Studio Code",
            ["CODE"] = "Visual Studio Code",
            ["EXCEL.EXE"] = "Excel",
            ["EXCEL"] = "Excel",
            ["EXPLORER.EXE"] = "File Explorer",
            ["EXPLORER"] = "File Explorer",
            ["POWERPNT.EXE"] = "PowerPoint",
            ["POWERPNT"] = "PowerPoint",
            ["ONENOTE.EXE"] = "OneNote",
            ["ONENOTE"] = "OneNote",
            ["WINWORD.EXE"] = "Word",
            ["WINWORD"] = "Word",
        };
        public static LruCache<int?, BrowserMessage> DocumentCacheById { get; private set; }

        public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }
        private WebSocketServer _server;

        public DocumentSocketServer() {
            DocumentCacheById = new LruCache<int?, BrowserMessage>(
                maxSize: null,
                defaultItemLife: TimeSpan.FromMinutes(60.0),
                maxTotalSize: null,
                itemSizeFunc: null,
                itemLife: null,
                disposeOnEviction: true);
            DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(
                maxSize: null,
                defaultItemLife: TimeSpan.FromMinutes(60.0),
                maxTotalSize: null,
                itemSizeFunc: null,
                itemLife: null,
                disposeOnEviction: true);

            var timer = new System.Timers.Timer();
            timer.AutoReset = true;
            timer.Interval = 60000; // every minute
            timer.Elapsed += OnTimerElapsed;
            timer.Start();

            EnsureServerRunning();
        }


        public static DocumentInfo GetDocument(string? processName, int? processId)
        {
            var document = GetCurrentDocumentTab(processName, processId);
            return document == null ? null : SelectDocumentInfo(document);
        }

        private static DocumentInfo SelectDocumentInfo(BrowserMessage d)
        {
            if (d.DocumentType == null) return SelectDocumentInfoFromProcess(d);

            string documentType = d.DocumentType;

            string document = d.Document;
            if (document == null)
            {
                document = ShortenUrl(d.Url, documentType);
            }

            if (document == null)
            {
                return null;
            }

            string name = d.DocumentName;
            if (name == null)
            {
                name = ParseDocumentName(document, documentType);
            }

            return new DocumentInfo()
            {
                Name = name,
                Document = document,
                DocumentType = documentType,
                DocumentGroup = d.DocumentGroup
            };
        }

        private static DocumentInfo SelectDocumentInfoFromProcess(BrowserMessage d)
        {
            d.DocumentType = ApplicationTracker.WINDOW_DOCUMENT_PREFIX;
            d.Document = d.Title;
            return SelectDocumentInfo(d);
        }

        private static string ShortenUrl(string url, string type)
        {
            var isFile = !string.Equals(type, ApplicationTracker.WEB_PAGE_PREFIX, StringComparison.Ordinal);
            if (!isFile)
            {
                Uri uri = new Uri(url);
                if (uri == null)
                {
                    return null;
                }
                return UrlTool.ShortenUrl(uri);
            }

            return url;
        }

        private static string ParseDocumentName(string document, string documentType)
        {
            if (string.Equals(documentType, ApplicationTracker.FILE_PREFIX, StringComparison.Ordinal) ||
                string.Equals(documentType, ApplicationTracker.DIRECTORY_PREFIX, StringComparison.Ordinal))
            {
                var uri = new Uri(document);
                if (uri == null)
                {
                    return null;
                }
                return uri.Segments.LastOrDefault();
            }

            if (string.Equals(documentType, ApplicationTracker.WEB_PAGE_PREFIX, StringComparison.Ordinal))
            {
                return UrlTool.ParseName(new Uri(document));
            }

            return document;
        }

        public static bool? IsPrivate(string processName, int? processId)
        {
            var document = GetCurrentDocumentTab(processName, processId);
            return document == null ? null : document.IsPrivate;
        }
        private static BrowserMessage GetCurrentDocumentTab(string processName, int? processId)
        {
            BrowserMessage document = processId.HasValue ? DocumentCacheById.GetValueOrDefault(processId.Value) : null;
            if (document != null || processName == null) return document;
            var processLookupName = GetProcessName(processName);
            var lookupName = _mapProcessNames.GetValueOrDefault(processLookupName)?.ToUpperInvariant();
            if(lookupName == null) lookupName = processLookupName;
            return DocumentCacheByProcessName.GetValueOrDefault(lookupName);
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            EnsureServerRunning();
        }
    }
}
