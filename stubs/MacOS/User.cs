// Part of the macOS stand-in: events and their monitors, modal answers (alerts, save panels), the workspace, and StandInUser,
// the stand-in's one input class.
using System.Collections.Concurrent;
using System.Reflection;
using Foundation;

namespace AppKit
{
    public enum NSEventType : ulong { LeftMouseDown = 1, LeftMouseUp = 2, RightMouseDown = 3, RightMouseUp = 4 }
    [Flags] public enum NSEventMask : ulong { LeftMouseDown = 1 << 1, LeftMouseUp = 1 << 2, RightMouseDown = 1 << 3, RightMouseUp = 1 << 4 }
    [Flags] public enum NSEventModifierMask : ulong { AlphaShiftKeyMask = 1 << 16, ShiftKeyMask = 1 << 17, ControlKeyMask = 1 << 18, AlternateKeyMask = 1 << 19, CommandKeyMask = 1 << 20 }
    public enum NSAlertStyle : ulong { Warning = 0, Informational = 1, Critical = 2 }
    public enum NSAlertButtonReturn : long { First = 1000, Second = 1001, Third = 1002 }

    public delegate NSEvent LocalEventHandler(NSEvent theEvent);
    public delegate void GlobalEventHandler(NSEvent theEvent);

    /// <summary>
    /// The stand-in's one input: the user at the screen that is not there. Queue answers before the code asks; without one,
    /// an alert is answered with its first button, a save panel is cancelled and a popped-up menu is dismissed.
    /// Clicks are mouse-downs that go through the event monitors, as on macOS.
    /// </summary>
    public static class StandInUser
    {
        static readonly ConcurrentQueue<int> Alerts = new(), MenuItems = new();
        static readonly ConcurrentQueue<string> SavePaths = new();

        /// <summary>The next alert is answered with this button (0 = the first, NSAlertButtonReturn.First).</summary>
        public static void NextAlertButton(int index) => Alerts.Enqueue(index);
        /// <summary>The next save panel is answered OK with this file (null: cancel).</summary>
        public static void NextSavePanelPath(string path) => SavePaths.Enqueue(path);
        /// <summary>The next menu that pops up (NSMenu.PopUpMenu) is answered with this item.</summary>
        public static void NextMenuItem(int index) => MenuItems.Enqueue(index);

        /// <summary>A mouse-down on the view (on the main thread): local monitors see it first and may swallow it; then the view gets it (a button is clicked).</summary>
        public static void Click(NSView view, NSEventModifierMask modifiers = 0, bool rightButton = false) => NSApplication.RunOnMain(() =>
        {
            var e = NSEvent.ThroughLocalMonitors(new NSEvent(rightButton ? NSEventType.RightMouseDown : NSEventType.LeftMouseDown, view.Window, modifiers));
            if (e != null) view.MouseDown(e);
        });

        /// <summary>A mouse-down in another application: only global monitors see it.</summary>
        public static void ClickElsewhere(bool rightButton = false) => NSApplication.RunOnMain(() =>
            NSEvent.ToGlobalMonitors(new NSEvent(rightButton ? NSEventType.RightMouseDown : NSEventType.LeftMouseDown, null, 0)));

        /// <summary>The app's status items (the menu bar holding them is not otherwise reachable).</summary>
        public static NSStatusItem[] StatusItems => NSStatusBar.SystemStatusBar.Items.ToArray();

        internal static int TakeAlertButton() => Alerts.TryDequeue(out var i) ? i : 0;
        internal static string TakeSavePanelPath() => SavePaths.TryDequeue(out var p) ? p : null;
        internal static int? TakeMenuItem() => MenuItems.TryDequeue(out var i) ? i : null;
    }

    public class NSEvent : NSObject
    {
        sealed record Monitor(NSEventMask Mask, LocalEventHandler Local, GlobalEventHandler Global);
        static readonly List<(NSObject Token, Monitor Monitor)> Monitors = new();

        internal NSEvent(NSEventType type, NSWindow window, NSEventModifierMask modifierFlags) { Type = type; Window = window; ModifierFlags = modifierFlags; }
        public NSEventType Type { get; }
        public NSWindow Window { get; }
        public NSEventModifierMask ModifierFlags { get; }

        public static NSObject AddLocalMonitorForEventsMatchingMask(NSEventMask mask, LocalEventHandler handler) => Add(new Monitor(mask, handler, null));
        public static NSObject AddGlobalMonitorForEventsMatchingMask(NSEventMask mask, GlobalEventHandler handler) => Add(new Monitor(mask, null, handler));
        public static void RemoveMonitor(NSObject eventMonitor)
        {
            lock (Monitors) Monitors.RemoveAll(m => m.Token == eventMonitor);
        }

        static NSObject Add(Monitor monitor)
        {
            var token = new NSObject();
            lock (Monitors) Monitors.Add((token, monitor));
            return token;
        }

        static Monitor[] Matching(NSEvent e)
        {
            lock (Monitors) return Monitors.Select(m => m.Monitor).Where(m => ((ulong)m.Mask & (1ul << (int)e.Type)) != 0).ToArray();
        }

        internal static NSEvent ThroughLocalMonitors(NSEvent e)
        {
            foreach (var m in Matching(e).Where(m => m.Local != null))
                if ((e = m.Local(e)) == null) return null;
            return e;
        }

        internal static void ToGlobalMonitors(NSEvent e)
        {
            foreach (var m in Matching(e).Where(m => m.Global != null)) m.Global(e);
        }
    }

    public class NSAlert : NSObject
    {
        readonly List<NSButton> _buttons = new();
        public string MessageText { get; set; } = "";
        public string InformativeText { get; set; } = "";
        public NSAlertStyle AlertStyle { get; set; }
        public NSButton[] Buttons => _buttons.ToArray();

        public NSButton AddButton(string title)
        {
            var button = new NSButton { Title = title, Tag = 1000 + _buttons.Count };
            _buttons.Add(button);
            return button;
        }

        public nint RunModal() => Answer();

        public void BeginSheetForResponse(NSWindow sheetWindow, Action<nint> resultHandler)
        {
            var answer = Answer();
            NSApplication.Later(() => resultHandler(answer));
        }

        /// <summary>The texts go to the log; the answer is the button StandInUser queued, else the first.</summary>
        nint Answer()
        {
            var index = StandInUser.TakeAlertButton();
            var titles = _buttons.Count == 0 ? ["OK"] : _buttons.Select(b => b.Title).ToArray();
            NSApplication.Log($"alert ({AlertStyle}): \"{MessageText}\" \"{InformativeText}\" [{string.Join(", ", titles)}] -> {(index < titles.Length ? titles[index] : "#" + index)}");
            return (nint)NSAlertButtonReturn.First + index;
        }
    }

    public class NSSavePanel : NSObject
    {
        public static NSSavePanel SavePanel => new();
        public string Title { get; set; } = "";
        public string NameFieldStringValue { get; set; } = "";
        public NSUrl Url { get; private set; }

        /// <summary>Answers OK (1) with the path StandInUser queued, else cancel (0).</summary>
        public void BeginSheet(NSWindow window, Action<nint> onComplete)
        {
            var path = StandInUser.TakeSavePanelPath();
            Url = path == null ? null : NSUrl.CreateFileUrl(path, false, null);
            NSApplication.Log($"save panel \"{Title}\" ({NameFieldStringValue}) -> {path ?? "cancel"}");
            NSApplication.Later(() => onComplete(path == null ? 0 : 1));
        }
    }

    public class NSWorkspace : NSObject
    {
        public static NSWorkspace SharedWorkspace { get; } = new();

        /// <summary>No browser or Finder here: the URL is logged, and an http(s) URL on loopback is fetched as a browser would.</summary>
        public bool OpenUrl(NSUrl url)
        {
            NSApplication.Log("open " + url);
            StandInBrowser.Visit(url);
            return true;
        }

        public NSImage IconForFile(string fullPath) => NSImage.Blank(16, 32);
        public NSRunningApplication FrontmostApplication => NSRunningApplication.CurrentApplication;
    }

    /// <summary>This process is the only application the stand-in knows.</summary>
    public class NSRunningApplication : NSObject
    {
        public static NSRunningApplication CurrentApplication { get; } = new();
        public string LocalizedName => Assembly.GetEntryAssembly()?.GetName().Name ?? Path.GetFileNameWithoutExtension(Environment.ProcessPath);
        public NSUrl BundleUrl => NSUrl.CreateFileUrl(AppContext.BaseDirectory, true, null);
        public NSUrl ExecutableUrl => Environment.ProcessPath is { } p ? NSUrl.CreateFileUrl(p, false, null) : null;
        public int ProcessIdentifier => Environment.ProcessId;
    }

    /// <summary>The browser of a user who signs in at once: GETs a loopback http(s) URL and follows redirects while they stay on loopback.</summary>
    static class StandInBrowser
    {
        static readonly HttpClient Client = new(new SocketsHttpHandler
        {
            AllowAutoRedirect = false,
            SslOptions = { RemoteCertificateValidationCallback = delegate { return true; } },
        });

        internal static void Visit(NSUrl url)
        {
            if (!Uri.TryCreate(url?.AbsoluteString, UriKind.Absolute, out var uri) || !OnLoopback(uri)) return;
            _ = Task.Run(async () =>
            {
                try
                {
                    for (var hops = 0; hops < 20; hops++)
                    {
                        using var response = await Client.GetAsync(uri);
                        NSApplication.Log($"browser: GET {uri} -> {(int)response.StatusCode}");
                        if ((int)response.StatusCode is < 300 or >= 400 || response.Headers.Location == null) return;
                        uri = new Uri(uri, response.Headers.Location);
                        if (!OnLoopback(uri)) { NSApplication.Log($"browser: not following {uri} off loopback"); return; }
                    }
                }
                catch (Exception e) when (e is HttpRequestException or TaskCanceledException) { NSApplication.Log($"browser: GET {uri} failed: {e.Message}"); }
            });
        }

        static bool OnLoopback(Uri uri) => uri.Scheme is "http" or "https" && uri.IsLoopback;
    }
}
