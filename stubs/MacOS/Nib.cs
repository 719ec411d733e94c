// Part of the macOS stand-in: the nib loader, reading Interface Builder .xib XML from the app's Resources folder.
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    /// <summary>
    /// One loading of &lt;bundle resources&gt;/&lt;name&gt;.xib: creates the objects under &lt;objects&gt; (a customClass through the
    /// [Register] names of the loaded assemblies, else the element's AppKit class), reads their titles, states and values,
    /// then makes the &lt;connections&gt; (outlets set properties, actions set Action/Target). Id -2 is the owner, -3 the application.
    /// </summary>
    sealed class Nib
    {
        static readonly Dictionary<string, Type> Standard = new()
        {
            ["window"] = typeof(NSWindow), ["panel"] = typeof(NSWindow), ["view"] = typeof(NSView), ["customView"] = typeof(NSView),
            ["clipView"] = typeof(NSClipView), ["button"] = typeof(NSButton), ["textField"] = typeof(NSTextField),
            ["secureTextField"] = typeof(NSSecureTextField), ["popUpButton"] = typeof(NSPopUpButton), ["menu"] = typeof(NSMenu),
            ["menuItem"] = typeof(NSMenuItem), ["comboBox"] = typeof(NSComboBox), ["datePicker"] = typeof(NSDatePicker),
            ["scrollView"] = typeof(NSScrollView), ["textView"] = typeof(NSTextView), ["stackView"] = typeof(NSStackView),
            ["box"] = typeof(NSBox), ["matrix"] = typeof(NSMatrix), ["progressIndicator"] = typeof(NSProgressIndicator),
            ["wkWebView"] = typeof(WebKit.WKWebView), ["webView"] = typeof(WebKit.WKWebView), ["tableView"] = typeof(NSTableView),
            ["tableColumn"] = typeof(NSTableColumn), ["buttonCell"] = typeof(NSButtonCell), ["textFieldCell"] = typeof(NSTextFieldCell),
            ["customObject"] = typeof(NSObject),
        };
        static Dictionary<string, Type> _registered = new();

        readonly string _path;
        readonly NSObject _owner;
        readonly Dictionary<string, NSObject> _ids = new();
        readonly List<NSObject> _created = new();
        readonly List<(NSObject Source, XElement Connections)> _connections = new();
        readonly List<(NSPopUpButton Button, string ItemId)> _selections = new();
        internal readonly List<NSObject> TopLevel = new();

        Nib(string path, NSObject owner) { _path = path; _owner = owner; }

        internal static Nib Load(string name, NSBundle bundle, NSObject owner)
        {
            // AppKit loads compiled .nib files from the bundle; this reads the .xib source itself.
            var path = Path.Combine(bundle.ResourcePath, name + ".xib");
            if (!File.Exists(path)) throw new InvalidOperationException($"Could not load the nib '{name}': {path} does not exist");
            var nib = new Nib(path, owner);
            var objects = XDocument.Load(path).Root?.Element("objects") ?? throw new FormatException($"{path}: no <objects>");
            foreach (var e in objects.Elements())
                if (nib.Build(e) is { } o && ((string)e.Attribute("id"))?.StartsWith('-') != true) nib.TopLevel.Add(o);
            foreach (var (source, connections) in nib._connections) nib.Connect(source, connections);
            foreach (var (button, itemId) in nib._selections) button.SelectItem(nib.Resolve(itemId) as NSMenuItem);
            return nib;
        }

        /// <summary>AwakeFromNib to every object made, then to the owner.</summary>
        internal void Awake()
        {
            foreach (var o in _created) o.AwakeFromNib();
            _owner.AwakeFromNib();
        }

        NSObject Build(XElement e)
        {
            var id = (string)e.Attribute("id");
            var o = id switch { "-2" => _owner, "-3" => NSApplication.SharedApplication, "-1" => null, _ => Create(e) };
            if (o == null) return null;
            if (id != null) _ids[id] = o;
            if (o != _owner && o is not NSApplication) Apply(o, e);
            foreach (var c in e.Elements()) Child(o, c);
            return o;
        }

        NSObject Create(XElement e)
        {
            var type = Standard.GetValueOrDefault(e.Name.LocalName);
            if ((string)e.Attribute("customClass") is { } cls)
            {
                var custom = FindClass(cls);
                if (custom == null) NSApplication.Log($"{_path}: unknown class {cls}, using {type?.Name}");
                type = custom ?? type;
            }
            if (type == null) return null;
            var o = type == typeof(NSTableColumn) ? new NSTableColumn((string)e.Attribute("identifier")) : Instantiate(type);
            _created.Add(o);
            return o;
        }

        void Child(NSObject o, XElement c)
        {
            var key = (string)c.Attribute("key");
            var name = c.Name.LocalName;
            if (name == "connections") _connections.Add((o, c));
            else if (name == "rect" && key == "frame" && o is NSView v) v.Frame = Rect(c);
            else if (name == "rect" && key == "contentRect" && o is NSWindow w) w.Frame = Rect(c);
            else if (name == "subviews" && o is NSView parent) foreach (var s in c.Elements()) { if (Build(s) is NSView sv) parent.AddSubview(sv); }
            else if (name == "items" && o is NSMenu menu) foreach (var s in c.Elements()) { if (Build(s) is NSMenuItem mi) menu.AddItem(mi); }
            else if (name == "cells" && o is NSMatrix matrix) foreach (var s in c.Descendants().Where(d => d.Name.LocalName.EndsWith("Cell"))) { if (Build(s) is NSCell cell) matrix.CellList.Add(cell); }
            else if (name == "tableColumns" && o is NSTableView table) foreach (var s in c.Elements()) { if (Build(s) is NSTableColumn col) table.AddColumn(col); }
            else if (name is "beginningViews" or "middleViews" or "endViews" or "views" && o is NSStackView stack) foreach (var s in c.Elements()) { if (Build(s) is NSView sv) stack.AddView(sv, NSStackViewGravity.Leading); }
            else if (key == "cell") Cell(o, c);
            else if (key == "headerCell" && o is NSTableColumn column) column.HeaderCell.StringValue = (string)c.Attribute("title") ?? "";
            else if (key == "contentView" && o is NSWindow window) window.ContentView = Build(c) as NSView;
            else if (key == "contentView" && o is NSScrollView scroll && Build(c) is NSView clip)
            {
                scroll.AddSubview(clip);
                scroll.DocumentView ??= clip.Subviews.FirstOrDefault();
            }
            else if (key == "documentView" && o is NSScrollView scroll2) scroll2.DocumentView = Build(c) as NSView;
            else if (key == "submenu" && o is NSMenuItem item) item.Submenu = Build(c) as NSMenu;
            else if (key == "menu" && o is NSView view) view.Menu = Build(c) as NSMenu;
        }

        /// <summary>A control's cell: its attributes and contents belong to the control.</summary>
        void Cell(NSObject o, XElement c)
        {
            if ((string)c.Attribute("id") is { } id) _ids[id] = o;
            Apply(o, c);
            foreach (var x in c.Elements())
            {
                var name = x.Name.LocalName;
                if (name == "objectValues" && o is NSComboBox combo) foreach (var s in x.Elements()) combo.Add(new NSString(s.Value));
                else if (name == "date" && (string)x.Attribute("key") == "date" && o is NSDatePicker picker)
                    picker.DateValue = NSDate.FromTimeIntervalSinceReferenceDate(double.Parse((string)x.Attribute("timeIntervalSinceReferenceDate") ?? "0", CultureInfo.InvariantCulture));
                else if (name == "menu" && o is NSView view) view.Menu = Build(x) as NSMenu;
                else if (name == "connections") _connections.Add((o, x));
            }
            if (o is NSComboBox box && box.Items.FindIndex(i => i.ToString() == box.StringValue) is var index and >= 0) box.SelectItem(index);
            if (o is NSPopUpButton popUp && (string)c.Attribute("selectedItem") is { } selected) _selections.Add((popUp, selected));
        }

        static void Apply(NSObject o, XElement e)
        {
            string A(string n) => (string)e.Attribute(n);
            var title = A("title");
            switch (o)
            {
                case NSWindow w: w.Title = title ?? w.Title; break;
                case NSButton b:
                    b.Title = title ?? b.Title;
                    if (A("state") == "on") b.State = NSCellStateValue.On;
                    b.ButtonType = A("type") switch { "check" => NSButtonType.Switch, "radio" => NSButtonType.Radio, "pushOnPushOff" => NSButtonType.PushOnPushOff, "toggle" => NSButtonType.Toggle, _ => b.ButtonType };
                    break;
                case NSTextField t:
                    t.StringValue = title ?? t.StringValue;
                    if (A("editable") != null) t.Editable = A("editable") == "YES";
                    if (A("selectable") != null) t.Selectable = A("selectable") == "YES";
                    t.PlaceholderString = A("placeholderString") ?? t.PlaceholderString;
                    break;
                case NSText text:
                    if (A("editable") != null) text.Editable = A("editable") == "YES";
                    if (A("selectable") != null) text.Selectable = A("selectable") == "YES";
                    break;
                case NSBox box: box.Title = title ?? box.Title; break;
                case NSStackView stack: if (A("orientation") == "vertical") stack.Orientation = NSUserInterfaceLayoutOrientation.Vertical; break;
                case NSTableColumn column: if (A("width") is { } width) column.Width = NFloat.Parse(width, CultureInfo.InvariantCulture); break;
                case NSMenu menu: menu.Title = title ?? menu.Title; break;
                case NSMenuItem item:
                    item.Title = title ?? item.Title;
                    if (A("state") == "on") item.State = NSCellStateValue.On;
                    item.Hidden |= A("hidden") == "YES";
                    item.Enabled &= A("enabled") != "NO";
                    item.Identifier = A("identifier") ?? item.Identifier;
                    if (A("tag") is { } itemTag) item.Tag = nint.Parse(itemTag, CultureInfo.InvariantCulture);
                    break;
                case NSCell cell:
                    cell.Title = title ?? cell.Title;
                    if (A("state") == "on") cell.State = NSCellStateValue.On;
                    cell.Enabled &= A("enabled") != "NO";
                    if (A("tag") is { } cellTag) cell.Tag = nint.Parse(cellTag, CultureInfo.InvariantCulture);
                    break;
            }
            if (o is NSView v)
            {
                v.Hidden |= A("hidden") == "YES";
                v.Identifier = A("identifier") ?? v.Identifier;
                if (A("tag") is { } tag) v.Tag = nint.Parse(tag, CultureInfo.InvariantCulture);
            }
            if (o is NSControl control && A("enabled") == "NO") control.Enabled = false;
        }

        void Connect(NSObject source, XElement connections)
        {
            foreach (var c in connections.Elements())
            {
                if (c.Name.LocalName == "outlet")
                    SetOutlet(source, (string)c.Attribute("property"), Resolve((string)c.Attribute("destination")));
                else if (c.Name.LocalName == "action")
                {
                    var selector = new Selector((string)c.Attribute("selector"));
                    var target = Resolve((string)c.Attribute("target"));
                    if (source is NSControl control) { control.Action = selector; control.Target = target; }
                    else if (source is NSMenuItem item) { item.Action = selector; item.Target = target; }
                }
            }
        }

        NSObject Resolve(string id) => id is null or "-1" ? null
            : _ids.TryGetValue(id, out var o) ? o : throw new FormatException($"{_path}: no object with id {id}");

        static void SetOutlet(NSObject o, string name, NSObject value)
        {
            if (value != null) value.OutletName = name;
            if (name == "window" && o is NSWindowController wc) { wc.Window = (NSWindow)value; return; }
            if (name == "view" && o is NSViewController vc) { vc.View = (NSView)value; return; }
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var n in new[] { name, char.ToUpperInvariant(name[0]) + name[1..] })
                for (var t = o.GetType(); t != null; t = t.BaseType)
                {
                    if (t.GetProperty(n, flags) is { CanWrite: true } p) { p.SetValue(o, value); return; }
                    if (t.GetField(n, flags) is { } f) { f.SetValue(o, value); return; }
                }
            throw new InvalidOperationException($"[<{o.GetType().Name}> setValue:forUndefinedKey:]: this class is not key value coding-compliant for the key {name}.");
        }

        static CGRect Rect(XElement r)
        {
            NFloat D(string n) => NFloat.Parse((string)r.Attribute(n) ?? "0", CultureInfo.InvariantCulture);
            return new CGRect(D("x"), D("y"), D("width"), D("height"));
        }

        static NSObject Instantiate(Type t)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            try
            {
                if (t.GetConstructor(flags, [typeof(NSCoder)]) is { } coder) return (NSObject)coder.Invoke([new NSCoder()]);
                if (t.GetConstructor(flags, [typeof(NativeHandle)]) is { } handle) return (NSObject)handle.Invoke([NativeHandle.Zero]);
                if (t.GetConstructor(flags, [typeof(IntPtr)]) is { } ptr) return (NSObject)ptr.Invoke([IntPtr.Zero]);
                return (NSObject)Activator.CreateInstance(t, true);
            }
            catch (TargetInvocationException e) { throw e.InnerException!; }
        }

        /// <summary>The class registered under the name in an assembly that uses the stand-in, or an AppKit/WebKit class of that name.</summary>
        static Type FindClass(string name)
        {
            lock (Standard)
            {
                if (!_registered.ContainsKey(name))
                {
                    var found = new Dictionary<string, Type>();
                    var self = typeof(NSObject).Assembly;
                    foreach (var a in AppDomain.CurrentDomain.GetAssemblies().Where(a => a == self || a.GetReferencedAssemblies().Any(r => r.Name == self.GetName().Name)))
                    {
                        Type[] types;
                        try { types = a.GetTypes(); }
                        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray()!; }
                        foreach (var t in types)
                            if (typeof(NSObject).IsAssignableFrom(t) && t.GetCustomAttribute<RegisterAttribute>(false) is { } r)
                                found.TryAdd(r.Name ?? t.Name, t);
                    }
                    _registered = found;
                }
                return _registered.GetValueOrDefault(name) ?? typeof(NSObject).Assembly.GetType("AppKit." + name) ?? typeof(NSObject).Assembly.GetType("WebKit." + name);
            }
        }
    }
}
