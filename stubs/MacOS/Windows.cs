// Part of the macOS stand-in: AppKit's windows, window and view controllers, popovers, menus and the status bar.
using System.Reflection;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSWindowLevel : long { Normal = 0, Floating = 3, Submenu = 3, TornOffMenu = 3, MainMenu = 24, Status = 25, ModalPanel = 8, PopUpMenu = 101, ScreenSaver = 1000 }
    public enum NSRectEdge : ulong { MinXEdge = 0, MinYEdge = 1, MaxXEdge = 2, MaxYEdge = 3 }

    public class NSWindow : NSResponder
    {
        internal static readonly List<NSWindow> OnScreen = new();
        NSView _contentView;
        bool _closing;

        public NSWindow() { }
        public NSWindow(NativeHandle handle) : base(handle) { }
        public NSWindow(NSCoder coder) : base(coder) { }

        public string Title { get; set; } = "";
        public NSWindowLevel Level { get; set; }
        public CGRect Frame { get; set; }
        public NSObject Delegate { get; set; }
        public NSWindowController WindowController { get; internal set; }
        public bool IsVisible => OnScreen.Contains(this);
        public bool IsKeyWindow => NSApplication.SharedApplication.KeyWindow == this;
        public bool IsMiniaturized { get; private set; }
        public event EventHandler WillClose;

        public NSView ContentView
        {
            get => _contentView ??= new NSView { HostWindow = this };
            set
            {
                if (_contentView == value) return;
                if (_contentView != null)
                {
                    NSView.Disappear(_contentView);
                    _contentView.HostWindow = null;
                }
                _contentView = value;
                if (value == null) return;
                value.RemoveFromSuperview();
                value.HostWindow = this;
                if (IsVisible) NSView.Appear(value);
            }
        }

        public void SetContentSize(CGSize size)
        {
            ContentView.SetFrameSize(size);
            Frame = new CGRect(Frame.Location, size);
        }

        public void Center() { }
        public void MakeKeyAndOrderFront(NSObject sender)
        {
            Show();
            NSApplication.SharedApplication.KeyWindow = this;
        }
        public void OrderFront(NSObject sender) => Show();
        public void OrderFrontRegardless() => Show();
        public void OrderOut(NSObject sender) => Hide();
        public void Miniaturize(NSObject sender) => IsMiniaturized = true;
        /// <summary>The close button: asks the delegate's windowShouldClose: first, as macOS does.</summary>
        public void PerformClose(NSObject sender)
        {
            var ask = Delegate?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.GetCustomAttribute<ExportAttribute>()?.Selector == "windowShouldClose:");
            if (ask == null || (bool)ask.Invoke(Delegate, [sender])) Close();
        }

        /// <summary>Raises WillClose, then takes the window off screen (its views get ViewWillDisappear).</summary>
        public virtual void Close()
        {
            if (_closing) return;
            _closing = true;
            try
            {
                WillClose?.Invoke(this, EventArgs.Empty);
                Hide();
            }
            finally { _closing = false; }
        }

        internal void Show()
        {
            OnScreen.Remove(this);
            OnScreen.Insert(0, this);
            IsMiniaturized = false;
            NSView.Appear(ContentView);
        }

        internal void Hide()
        {
            if (!IsVisible) return;
            NSView.Disappear(ContentView);
            OnScreen.Remove(this);
            if (IsKeyWindow) NSApplication.SharedApplication.KeyWindow = OnScreen.FirstOrDefault();
        }
    }

    public class NSWindowController : NSResponder
    {
        NSWindow _window;
        bool _loaded;

        public NSWindowController() { }
        public NSWindowController(NativeHandle handle) : base(handle) { }
        public NSWindowController(NSCoder coder) : base(coder) { }
        public NSWindowController(NSWindow window) { Window = window; }
        /// <summary>The window comes from Resources/&lt;windowNibName&gt;.xib the first time Window is read.</summary>
        public NSWindowController(string windowNibName) { WindowNibName = windowNibName; }

        public string WindowNibName { get; }
        public bool IsWindowLoaded => _window != null;

        public virtual NSWindow Window
        {
            get
            {
                if (_window == null && WindowNibName != null && !_loaded) LoadWindow();
                return _window;
            }
            set
            {
                _window = value;
                if (value != null) value.WindowController = this;
            }
        }

        void LoadWindow()
        {
            _loaded = true;
            var nib = Nib.Load(WindowNibName, NSBundle.MainBundle, this);
            if (_window == null) Window = nib.TopLevel.OfType<NSWindow>().FirstOrDefault();
            nib.Awake();
            WindowDidLoad();
        }

        public virtual void WindowDidLoad() { }
        public virtual void ShowWindow(NSObject sender) => Window?.MakeKeyAndOrderFront(sender);
        public virtual void Close() => Window?.Close();
    }

    public class NSViewController : NSResponder
    {
        NSView _view;
        bool _loaded;

        public NSViewController() { }
        public NSViewController(NativeHandle handle) : base(handle) { }
        public NSViewController(NSCoder coder) : base(coder) { }
        /// <summary>The view comes from &lt;nibName&gt;.xib in the bundle's resources the first time View is read.</summary>
        public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull) { NibName = nibNameOrNull; NibBundle = nibBundleOrNull; }

        public string NibName { get; }
        public NSBundle NibBundle { get; }
        public bool IsViewLoaded => _view != null;

        public virtual NSView View
        {
            get
            {
                if (_view == null && NibName != null && !_loaded) LoadView();
                return _view;
            }
            set
            {
                _view = value;
                if (value != null) value.Controller = this;
            }
        }

        void LoadView()
        {
            _loaded = true;
            var nib = Nib.Load(NibName, NibBundle ?? NSBundle.MainBundle, this);
            if (_view == null) View = nib.TopLevel.OfType<NSView>().FirstOrDefault();
            nib.Awake();
        }

        public virtual void ViewWillAppear() { }
        public virtual void ViewDidAppear() { }
        public virtual void ViewWillDisappear() { }
        public virtual void ViewDidDisappear() { }
    }

    public class NSPopover : NSResponder
    {
        readonly NSWindow _window = new() { Level = NSWindowLevel.PopUpMenu };
        public NSViewController ContentViewController { get; set; }
        public bool Shown => _window.IsVisible;

        public void Show(CGRect relativeToRect, NSView positioningView, NSRectEdge preferredEdge)
        {
            _window.ContentView = ContentViewController.View;
            _window.Show();
        }

        public void PerformClose(NSObject sender) => Close();
        public void Close() => _window.Hide();
    }

    public class NSStatusBar : NSObject
    {
        internal readonly List<NSStatusItem> Items = new();
        public static NSStatusBar SystemStatusBar { get; } = new();
        public NSStatusItem CreateStatusItem(NFloat length)
        {
            var item = new NSStatusItem(length);
            Items.Add(item);
            return item;
        }
    }

    /// <summary>Each status item has its own small window on screen, holding its button.</summary>
    public class NSStatusItem : NSObject
    {
        readonly NSWindow _window = new() { Level = NSWindowLevel.Status };

        internal NSStatusItem(NFloat length)
        {
            Length = length;
            _window.ContentView = Button;
            _window.Show();
        }

        public NFloat Length { get; set; }
        public NSStatusBarButton Button { get; } = new() { Frame = new CGRect(0, 0, 22, 22) };
        public bool Visible
        {
            get => _window.IsVisible;
            set { if (value) _window.Show(); else _window.Hide(); }
        }
    }

    public class NSMenu : NSObject
    {
        readonly List<NSMenuItem> _items = new();
        public NSMenu() { }
        public NSMenu(string title) { Title = title; }
        public string Title { get; set; } = "";
        public NSMenuItem[] Items => _items.ToArray();
        public nint Count => _items.Count;
        public void AddItem(NSMenuItem newItem)
        {
            _items.Add(newItem);
            newItem.Menu = this;
        }
        public NSMenuItem ItemAt(nint index) => _items[(int)index];
        public NSMenuItem ItemWithTitle(string title) => _items.FirstOrDefault(i => i.Title == title);

        /// <summary>As if the user chose the item: Activated is raised and its action sent (on the main thread).</summary>
        public void PerformActionForItem(nint index) => NSApplication.RunOnMain(() => _items[(int)index].Perform());

        /// <summary>No one sees the menu: the item StandInUser queued is chosen, else the menu is dismissed (false).</summary>
        public bool PopUpMenu(NSMenuItem positioningItem, CGPoint location, NSView view)
        {
            var index = StandInUser.TakeMenuItem();
            NSApplication.Log($"menu popped up: [{string.Join(", ", _items.Select(i => i.Title))}] -> {(index is { } i ? _items[i].Title : "dismissed")}");
            if (index == null) return false;
            PerformActionForItem(index.Value);
            return true;
        }
    }

    public class NSMenuItem : NSObject
    {
        internal static readonly NSImage OnStateMark = new() { Name = "NSMenuOnStateTemplate" };
        public NSMenuItem() { }
        public NSMenuItem(string title) { Title = title; }
        public event EventHandler Activated;
        public string Title { get; set; } = "";
        public string Identifier { get; set; }
        public NSCellStateValue State { get; set; }
        public bool Hidden { get; set; }
        public bool Enabled { get; set; } = true;
        public nint Tag { get; set; }
        public NSImage Image { get; set; }
        public NSImage OnStateImage { get; set; } = OnStateMark;
        public NSImage OffStateImage { get; set; }
        public Selector Action { get; set; }
        public NSObject Target { get; set; }
        public NSMenu Menu { get; internal set; }
        public NSMenu Submenu { get; set; }

        internal void Perform()
        {
            Activated?.Invoke(this, EventArgs.Empty);
            if (Action != null) NSApplication.SharedApplication.SendAction(Action, Target, this);
        }
    }
}
