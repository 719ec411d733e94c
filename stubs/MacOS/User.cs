// Part of the macOS stand-in: events and their monitors, modal answers (alerts, save panels), the workspace, and StandInUser,
// the stand-in's one input class.
//
// The user on standard input: when NSApplication.Main runs with standard input redirected, each line read is a command, run on
// the main thread; each answer line goes to standard output starting with "[user] " (the stand-in's log stays on standard error).
// Windows are searched and dumped in this order: the key window, popovers, then the other visible windows, front to back.
//   click <name>       mouse-down on the visible control whose outlet name, title or identifier is <name> (a view on top of it
//                      that takes clicks gets it, as on screen), or choose the visible menu item so named (a view's menu,
//                      a pop-up button's items)                                                  -> ok | error: <why>
//   status             click the (first) status item's button, as on the menu bar              -> ok | error: <why>
//   close [<title>]    the close button of the window so titled (no title: the key window)      -> ok | error: <why>
//   set <name> <text>  type into the visible text field, combo box or text view (date picker: a date; scroll view: its
//                      document view) named by outlet name or identifier                         -> ok | error: <why>
//   alert <index>      answer the next alert with button <index> (0 = the first)                -> ok
//   save <path> | -    answer the next save panel with <path> (- = cancel)                      -> ok
//   menu <index>       choose item <index> in the next menu that pops up                        -> ok
//   dump               per window:   window "<title>" <controller class, else window class>
//                      then per visible control and menu item:   <kind> <outlet name or -> "<text>" [disabled] [on]
//                      (kinds: button checkbox radio popup statusbutton textfield securefield combobox label datepicker
//                      textview table matrix control menuitem; a line break in a text shows as \n); last:   end dump
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using CoreGraphics;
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

        internal static string OneLine(string s) => (s ?? "").Replace("\r", "").Replace("\n", "\\n");

        /// <summary>Runs the commands read from redirected standard input (see the top of this file) until its end.</summary>
        internal static void ReadCommands()
        {
            if (!Console.IsInputRedirected) return;
            new Thread(() =>
            {
                try
                {
                    while (Console.In.ReadLine() is { } line)
                    {
                        if ((line = line.Trim()).Length == 0) continue;
                        string answer = null;
                        try { NSApplication.RunOnMain(() => answer = Run(line)); }
                        catch (Exception e)
                        {
                            NSApplication.Log($"command '{line}' failed: {e}");
                            answer = "error: " + OneLine(e.Message);
                        }
                        Console.Out.Write(string.Concat(answer.Split('\n').Select(l => "[user] " + l + "\n")));
                    }
                }
                catch (IOException) { }
            }) { IsBackground = true, Name = "StandInUser" }.Start();
        }

        static string Run(string line)
        {
            var space = line.IndexOf(' ');
            var (verb, rest) = space < 0 ? (line, "") : (line[..space], line[(space + 1)..].Trim());
            switch (verb)
            {
                case "click": return ClickNamed(rest.Length > 1 && rest[0] == '"' && rest[^1] == '"' ? rest[1..^1] : rest);
                case "status":
                    if (StatusItems.FirstOrDefault() is not { } item) return "error: no status item";
                    Click(item.Button);
                    return "ok";
                case "close":
                    if ((rest.Length == 0 ? NSApplication.SharedApplication.KeyWindow : Windows().FirstOrDefault(w => w.Title == rest)) is not { } window)
                        return rest.Length == 0 ? "error: no key window" : $"error: no visible window is titled '{rest}'";
                    window.PerformClose(null);
                    return "ok";
                case "set": return Set(rest);
                case "alert": NextAlertButton(int.Parse(rest, CultureInfo.InvariantCulture)); return "ok";
                case "save": NextSavePanelPath(rest == "-" ? null : rest); return "ok";
                case "menu": NextMenuItem(int.Parse(rest, CultureInfo.InvariantCulture)); return "ok";
                case "dump":
                    var lines = new List<string>();
                    foreach (var w in Windows())
                    {
                        lines.Add($"window \"{OneLine(w.Title)}\" {(w.WindowController ?? (NSObject)w.ContentView.Controller ?? w).GetType().Name}");
                        foreach (var e in Elements(w))
                            lines.Add($"  {Kind(e)} {e.OutletName ?? "-"} \"{OneLine(Text(e))}\"{(Enabled(e) ? "" : " disabled")}{(On(e) ? " on" : "")}");
                    }
                    lines.Add("end dump");
                    return string.Join("\n", lines);
                default: return $"error: unknown command '{verb}'";
            }
        }

        static string ClickNamed(string name)
        {
            switch (Find(name, true))
            {
                case null: return $"error: nothing visible is named '{name}'";
                case var o when !Enabled(o): return $"error: '{name}' is disabled";
                case NSMenuItem item:
                    var popUp = Windows().SelectMany(w => Visible(w.ContentView)).OfType<NSPopUpButton>().FirstOrDefault(p => p.Menu == item.Menu);
                    popUp?.SelectItem(item);
                    item.Menu.PerformActionForItem(Array.IndexOf(item.Menu.Items, item));
                    if (item.Action == null && popUp?.Action != null) NSApplication.SharedApplication.SendAction(popUp.Action, popUp.Target, popUp);
                    return "ok";
                case NSView view:
                    Click(HitView(view));
                    return "ok";
                default: return $"error: '{name}' cannot be clicked";
            }
        }

        static string Set(string rest)
        {
            var space = rest.IndexOf(' ');
            var (name, text) = space < 0 ? (rest, "") : (rest[..space], rest[(space + 1)..]);
            // A scroll view so named: its document view, where a click in it lands.
            switch (Find(name, false) ?? (Windows().SelectMany(w => Visible(w.ContentView)).FirstOrDefault(v => v.OutletName == name) as NSScrollView)?.DocumentView)
            {
                case var o when o != null && !Enabled(o): return $"error: '{name}' is disabled";
                case NSComboBox box:
                    var index = box.Items.FindIndex(v => v.ToString() == text);
                    if (index >= 0) box.SelectItem(index);
                    else box.StringValue = text;
                    return "ok";
                case NSDatePicker picker:
                    var date = DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
                    picker.DateValue = NSDate.FromTimeIntervalSinceReferenceDate((date - new DateTimeOffset(2001, 1, 1, 0, 0, 0, TimeSpan.Zero)).TotalSeconds);
                    return "ok";
                case NSText view: view.Value = text; return "ok";
                case NSTextField field: field.StringValue = text; return "ok";
                default: return $"error: no visible text field is named '{name}'";
            }
        }

        /// <summary>The visible windows: the key window, popovers, then the others, front to back.</summary>
        static IEnumerable<NSWindow> Windows() => NSWindow.OnScreen.ToArray().OrderBy(w => w.IsKeyWindow ? 0 : w.Level == NSWindowLevel.PopUpMenu ? 1 : 2);

        static IEnumerable<NSView> Visible(NSView v) => v.Hidden ? [] : v.Subviews.SelectMany(Visible).Prepend(v);

        static IEnumerable<NSMenuItem> Items(NSMenu menu) => menu.Items.Where(i => !i.Hidden).SelectMany(i => i.Submenu == null ? [i] : Items(i.Submenu).Prepend(i));

        static IEnumerable<NSObject> Elements(NSWindow w) =>
            Visible(w.ContentView).SelectMany(v => (v is NSControl or NSText ? [v] : Array.Empty<NSObject>()).Concat(v.Menu == null ? [] : Items(v.Menu)));

        static NSObject Find(string name, bool byTitle) => Windows().SelectMany(Elements).FirstOrDefault(o => o.OutletName == name
            || (o is NSView v ? v.Identifier : (o as NSMenuItem)?.Identifier) == name
            || byTitle && (o is NSButton b ? b.Title : (o as NSMenuItem)?.Title) == name);

        /// <summary>The topmost visible view at the target's centre that takes mouse-downs itself (an overlay on a control gets its clicks).</summary>
        static NSView HitView(NSView target)
        {
            var at = WindowRect(target);
            if (target.Window is not { } window || at.Width <= 0 || at.Height <= 0) return target;
            NFloat x = at.X + at.Width / 2, y = at.Y + at.Height / 2;
            return Visible(window.ContentView).SkipWhile(v => v != target).LastOrDefault(v => WindowRect(v) is var r
                && x >= r.X && x < r.X + r.Width && y >= r.Y && y < r.Y + r.Height
                && (v == target || v.GetType().GetMethod(nameof(NSView.MouseDown))!.DeclaringType is { } d && d != typeof(NSView) && d != typeof(NSResponder))) ?? target;
        }

        static CGRect WindowRect(NSView v)
        {
            var r = v.Frame;
            for (var s = v.Superview; s != null; s = s.Superview) r = new CGRect(r.X + s.Frame.X, r.Y + s.Frame.Y, r.Width, r.Height);
            return r;
        }

        static string Kind(NSObject o) => o switch
        {
            NSMenuItem => "menuitem", NSPopUpButton => "popup", NSStatusBarButton => "statusbutton",
            NSButton { ButtonType: NSButtonType.Switch } => "checkbox", NSButton { ButtonType: NSButtonType.Radio } => "radio", NSButton => "button",
            NSComboBox => "combobox", NSSecureTextField => "securefield", NSTextField { Editable: true } => "textfield", NSTextField => "label",
            NSDatePicker => "datepicker", NSTableView => "table", NSMatrix => "matrix", NSText => "textview", _ => "control",
        };

        static string Text(NSObject o) => o switch
        {
            NSMenuItem m => m.Title, NSPopUpButton p => p.SelectedItem?.Title, NSDatePicker d => d.DateValue?.ToString(),
            NSTableView t => $"{t.RowCount} rows", NSMatrix m => m.SelectedCell?.Title, NSControl c => c.StringValue, NSText t => t.Value, _ => "",
        };

        static bool Enabled(NSObject o) => o is NSControl c ? c.Enabled : o is not NSMenuItem m || m.Enabled;
        static bool On(NSObject o) => (o is NSButton b ? b.State : (o as NSMenuItem)?.State) == NSCellStateValue.On;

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
            NSApplication.Log($"alert ({AlertStyle}): \"{StandInUser.OneLine(MessageText)}\" \"{StandInUser.OneLine(InformativeText)}\" [{string.Join(", ", titles)}] -> {(index < titles.Length ? titles[index] : "#" + index)}");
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
