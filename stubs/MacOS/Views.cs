// Part of the macOS stand-in: AppKit's responders, views and controls (plain properties holding values; nothing is drawn).
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSCellStateValue : long { Mixed = -1, Off = 0, On = 1 }
    public enum NSButtonType : ulong { MomentaryLightButton, PushOnPushOff, Toggle, Switch, Radio, MomentaryChange, OnOff, MomentaryPushIn }
    public enum NSTextAlignment : ulong { Left = 0, Center = 1, Right = 2, Justified = 3, Natural = 4 }
    public enum NSUnderlineStyle : long { None = 0, Single = 1, Thick = 2, Double = 9 }
    public enum NSStackViewGravity : long { Top = 1, Leading = 1, Center = 2, Bottom = 3, Trailing = 3 }
    public enum NSUserInterfaceLayoutOrientation : long { Horizontal = 0, Vertical = 1 }
    [Flags] public enum NSViewResizingMask : ulong { NotSizable = 0, MinXMargin = 1, WidthSizable = 2, MaxXMargin = 4, MinYMargin = 8, HeightSizable = 16, MaxYMargin = 32 }

    public class NSResponder : NSObject
    {
        public NSResponder() { }
        public NSResponder(NativeHandle handle) : base(handle) { }
        public NSResponder(NSCoder coder) : base(coder) { }
        public virtual NSResponder NextResponder { get; set; }
        public virtual void MouseDown(NSEvent theEvent) => NextResponder?.MouseDown(theEvent);
        public virtual bool BecomeFirstResponder() => true;
    }

    public class NSView : NSResponder
    {
        readonly List<NSView> _subviews = new();
        NSResponder _nextResponder;
        NSLayoutXAxisAnchor _leadingAnchor;
        internal NSWindow HostWindow;          // set on a window's content view
        internal NSViewController Controller;  // the controller whose View this is
        internal bool Appeared;

        public NSView() { }
        public NSView(NativeHandle handle) : base(handle) { }
        public NSView(NSCoder coder) : base(coder) { }
        public NSView(CGRect frameRect) { Frame = frameRect; }

        public virtual CGRect Frame { get; set; }
        public CGRect Bounds => new(0, 0, Frame.Width, Frame.Height);
        public NSView[] Subviews => _subviews.ToArray();
        public NSView Superview { get; private set; }
        public NSWindow Window => Superview != null ? Superview.Window : HostWindow;
        public override NSResponder NextResponder { get => _nextResponder ?? (NSResponder)Controller ?? Superview; set => _nextResponder = value; }
        public bool Hidden { get; set; }
        public bool AutoresizesSubviews { get; set; } = true;
        public NSViewResizingMask AutoresizingMask { get; set; }
        public bool WantsLayer { get; set; }
        public NFloat AlphaValue { get; set; } = 1;
        public string Identifier { get; set; }
        public nint Tag { get; set; }
        public NSView NextKeyView { get; set; }
        public virtual NSMenu Menu { get; set; }
        public NSLayoutXAxisAnchor LeadingAnchor => _leadingAnchor ??= new NSLayoutXAxisAnchor(this);

        public virtual bool AcceptsFirstMouse(NSEvent theEvent) => false;
        public void SetFrameSize(CGSize newSize) => Frame = new CGRect(Frame.Location, newSize);

        public virtual void AddSubview(NSView aView)
        {
            aView.RemoveFromSuperview();
            _subviews.Add(aView);
            aView.Superview = this;
            if (Window?.IsVisible == true) Appear(aView);
        }

        public virtual void RemoveFromSuperview()
        {
            if (Superview == null) return;
            Disappear(this);
            Superview._subviews.Remove(this);
            Superview = null;
        }

        internal IEnumerable<NSView> Tree() => _subviews.ToArray().SelectMany(s => s.Tree()).Prepend(this);

        /// <summary>Views coming on screen: their controllers get ViewWillAppear, then ViewDidAppear.</summary>
        internal static void Appear(NSView root)
        {
            var shown = new List<NSView>();
            foreach (var v in root.Tree().ToList())
            {
                if (v.Appeared || v.Window?.IsVisible != true) continue;
                v.Appeared = true;
                shown.Add(v);
                v.Controller?.ViewWillAppear();
            }
            foreach (var v in shown) v.Controller?.ViewDidAppear();
        }

        internal static void Disappear(NSView root)
        {
            var hidden = new List<NSView>();
            foreach (var v in root.Tree().ToList())
            {
                if (!v.Appeared) continue;
                v.Appeared = false;
                hidden.Add(v);
                v.Controller?.ViewWillDisappear();
            }
            foreach (var v in hidden) v.Controller?.ViewDidDisappear();
        }
    }

    public class NSClipView : NSView { }

    public class NSBox : NSView
    {
        public NSBox() { }
        public NSBox(NativeHandle handle) : base(handle) { }
        public NSBox(NSCoder coder) : base(coder) { }
        public string Title { get; set; } = "";
    }

    public class NSProgressIndicator : NSView
    {
        public NSProgressIndicator() { }
        public NSProgressIndicator(NativeHandle handle) : base(handle) { }
        public NSProgressIndicator(NSCoder coder) : base(coder) { }
    }

    public class NSControl : NSView
    {
        public NSControl() { }
        public NSControl(NativeHandle handle) : base(handle) { }
        public NSControl(NSCoder coder) : base(coder) { }
        public NSControl(CGRect frameRect) : base(frameRect) { }

        public event EventHandler Activated;
        public virtual bool Enabled { get; set; } = true;
        public virtual string StringValue { get; set; } = "";
        public NSFont Font { get; set; }
        public NSTextAlignment Alignment { get; set; }
        public Selector Action { get; set; }
        public NSObject Target { get; set; }
        public bool Highlighted { get; set; }

        /// <summary>A click (on the main thread): a disabled control ignores it; else Activated is raised and the action sent.</summary>
        public virtual void PerformClick(NSObject sender) => NSApplication.RunOnMain(() =>
        {
            if (!Enabled) return;
            Clicked();
            Activated?.Invoke(this, EventArgs.Empty);
            if (Action != null) NSApplication.SharedApplication.SendAction(Action, Target, this);
        });

        internal virtual void Clicked() { }
    }

    public class NSButton : NSControl
    {
        NSAttributedString _attributedTitle;

        public NSButton() { }
        public NSButton(NativeHandle handle) : base(handle) { }
        public NSButton(NSCoder coder) : base(coder) { }
        public NSButton(CGRect frameRect) : base(frameRect) { }

        public string Title { get; set; } = "";
        public override string StringValue { get => Title; set => Title = value; }
        public NSAttributedString AttributedTitle { get => _attributedTitle ?? new NSAttributedString(Title); set { _attributedTitle = value; Title = value?.Value ?? ""; } }
        public NSCellStateValue State { get; set; }
        public NSImage Image { get; set; }
        internal NSButtonType ButtonType { get; set; }
        public void SetButtonType(NSButtonType aType) => ButtonType = aType;

        /// <summary>Check boxes toggle; radio buttons turn on and turn off the radio buttons with the same action beside them.</summary>
        internal override void Clicked()
        {
            if (ButtonType is NSButtonType.Switch or NSButtonType.PushOnPushOff or NSButtonType.Toggle or NSButtonType.OnOff)
                State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
            else if (ButtonType == NSButtonType.Radio)
            {
                foreach (var b in Superview?.Subviews.OfType<NSButton>() ?? [])
                    if (b != this && b.ButtonType == NSButtonType.Radio && Equals(b.Action, Action)) b.State = NSCellStateValue.Off;
                State = NSCellStateValue.On;
            }
        }

        public override void MouseDown(NSEvent theEvent) => PerformClick(this);
    }

    public class NSStatusBarButton : NSButton { }

    public class NSPopUpButton : NSButton
    {
        NSMenuItem _selected;
        public NSPopUpButton() { }
        public NSPopUpButton(NativeHandle handle) : base(handle) { }
        public NSPopUpButton(NSCoder coder) : base(coder) { }
        public NSMenuItem SelectedItem => _selected != null && Menu?.Items.Contains(_selected) == true ? _selected : Menu?.Items.FirstOrDefault();
        public void SelectItem(NSMenuItem item) => _selected = item;
        public void SelectItem(nint index) => _selected = index < 0 ? null : Menu.Items[index];
    }

    public class NSTextField : NSControl
    {
        NSTextFieldCell _cell;
        public NSTextField() { }
        public NSTextField(NativeHandle handle) : base(handle) { }
        public NSTextField(NSCoder coder) : base(coder) { }
        public NSTextField(CGRect frameRect) : base(frameRect) { }
        public bool Bordered { get; set; } = true;
        public bool DrawsBackground { get; set; }
        public bool Editable { get; set; } = true;
        public bool Selectable { get; set; } = true;
        public NSColor TextColor { get; set; }
        public string PlaceholderString { get; set; }
        public NSTextFieldCell Cell => _cell ??= new NSTextFieldCell();
    }

    public class NSSecureTextField : NSTextField
    {
        public NSSecureTextField() { }
        public NSSecureTextField(NativeHandle handle) : base(handle) { }
        public NSSecureTextField(NSCoder coder) : base(coder) { }
    }

    public class NSComboBox : NSTextField
    {
        internal readonly List<NSObject> Items = new();
        public NSComboBox() { }
        public NSComboBox(NativeHandle handle) : base(handle) { }
        public NSComboBox(NSCoder coder) : base(coder) { }
        public NSObject[] Values => Items.ToArray();
        public nint SelectedIndex { get; private set; } = -1;
        public void Add(NSObject value) => Items.Add(value);
        public void Select(NSObject value) => SelectItem(Items.IndexOf(value));
        public void SelectItem(nint index)
        {
            SelectedIndex = index;
            if (index >= 0) StringValue = Items[(int)index].ToString();
        }
    }

    public class NSDatePicker : NSControl
    {
        public NSDatePicker() { }
        public NSDatePicker(NativeHandle handle) : base(handle) { }
        public NSDatePicker(NSCoder coder) : base(coder) { }
        public NSDate DateValue { get; set; } = NSDate.Now;
        public NSTimeZone TimeZone { get; set; }
    }

    public class NSMatrix : NSControl
    {
        internal readonly List<NSCell> CellList = new();
        public NSMatrix() { }
        public NSMatrix(NativeHandle handle) : base(handle) { }
        public NSMatrix(NSCoder coder) : base(coder) { }
        public NSCell[] Cells => CellList.ToArray();
        public NSCell SelectedCell => CellList.FirstOrDefault(c => c.State == NSCellStateValue.On);
    }

    public class NSCell : NSObject
    {
        public string StringValue { get; set; } = "";
        public string Title { get => StringValue; set => StringValue = value; }
        public bool Wraps { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public NSCellStateValue State { get; set; }
        public nint Tag { get; set; }
    }

    public class NSTextFieldCell : NSCell { }
    public class NSTableHeaderCell : NSTextFieldCell { }
    public class NSButtonCell : NSCell { }

    public class NSScrollView : NSView
    {
        NSView _documentView;
        public NSScrollView() { }
        public NSScrollView(NativeHandle handle) : base(handle) { }
        public NSScrollView(NSCoder coder) : base(coder) { }
        public NSScrollView(CGRect frameRect) : base(frameRect) { }
        public NSView DocumentView
        {
            get => _documentView;
            set
            {
                _documentView?.RemoveFromSuperview();
                _documentView = value;
                if (value != null && value.Superview == null) AddSubview(value);
            }
        }
    }

    public class NSText : NSView
    {
        public NSText() { }
        public NSText(NativeHandle handle) : base(handle) { }
        public NSText(NSCoder coder) : base(coder) { }
        public virtual string Value { get; set; } = "";
        public bool Editable { get; set; } = true;
        public bool Selectable { get; set; } = true;
        public bool RichText { get; set; } = true;
    }

    public class NSTextStorage : NSMutableAttributedString { }

    public class NSTextView : NSText
    {
        public NSTextView() { }
        public NSTextView(NativeHandle handle) : base(handle) { }
        public NSTextView(NSCoder coder) : base(coder) { }
        public NSTextStorage TextStorage { get; } = new();
        public override string Value
        {
            get => TextStorage.Value;
            set
            {
                TextStorage.Text.Clear().Append(value);
                TextStorage.Attributes.Clear();
            }
        }
    }

    public class NSStackView : NSView
    {
        public NSStackView() { }
        public NSStackView(NativeHandle handle) : base(handle) { }
        public NSStackView(NSCoder coder) : base(coder) { }
        public NSStackView(CGRect frameRect) : base(frameRect) { }
        public NSUserInterfaceLayoutOrientation Orientation { get; set; }
        public NSView[] Views => Subviews;
        /// <summary>Adds the view after the others: below them when vertical (flipped, top down), to their right when horizontal.</summary>
        public void AddView(NSView view, NSStackViewGravity gravity)
        {
            var last = Subviews.LastOrDefault()?.Frame;
            var f = view.Frame;
            view.Frame = Orientation == NSUserInterfaceLayoutOrientation.Vertical
                ? new CGRect(f.X, last is { } l ? l.Y + l.Height : 0, f.Width, f.Height)
                : new CGRect(last is { } r ? r.X + r.Width : 0, f.Y, f.Width, f.Height);
            AddSubview(view);
        }
    }

    public class NSTableColumn : NSObject
    {
        public NSTableColumn(string identifier) { Identifier = identifier; }
        public string Identifier { get; set; }
        public NSTableHeaderCell HeaderCell { get; } = new();
        public NFloat Width { get; set; } = 100;
    }

    public class NSTableViewDataSource : NSObject
    {
        public virtual nint GetRowCount(NSTableView tableView) => 0;
    }

    public class NSTableViewDelegate : NSObject
    {
        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
    }

    public class NSTableView : NSControl
    {
        readonly List<NSTableColumn> _columns = new();
        public NSTableView() { }
        public NSTableView(NativeHandle handle) : base(handle) { }
        public NSTableView(NSCoder coder) : base(coder) { }
        public NSTableColumn[] TableColumns() => _columns.ToArray();
        public void AddColumn(NSTableColumn tableColumn) => _columns.Add(tableColumn);
        public NSTableViewDataSource DataSource { get; set; }
        public NSTableViewDelegate Delegate { get; set; }
        public bool AllowsEmptySelection { get; set; } = true;
        public bool AllowsMultipleSelection { get; set; }
        public nint SelectedRow { get; private set; } = -1;
        public nint RowCount => DataSource?.GetRowCount(this) ?? 0;
        public void SelectRow(nint row, bool byExtendingSelection) => SelectedRow = row < RowCount ? row : SelectedRow;
        /// <summary>No views are recycled here, so the delegate always makes a new one.</summary>
        public NSView MakeView(string identifier, NSObject owner) => null;
        /// <summary>The cell view of a row, made by the delegate (the table is not drawn, so this is how its rows are seen).</summary>
        public NSView GetView(nint column, nint row, bool makeIfNecessary) => Delegate?.GetViewForItem(this, _columns[(int)column], row);
    }

    public class NSLayoutAnchor : NSObject
    {
        internal NSLayoutAnchor(NSView view) { Item = view; }
        internal NSView Item { get; }
        public NSLayoutConstraint ConstraintEqualTo(NSLayoutAnchor anchor) => new(this, anchor);
    }

    public class NSLayoutXAxisAnchor : NSLayoutAnchor
    {
        internal NSLayoutXAxisAnchor(NSView view) : base(view) { }
    }

    public class NSLayoutConstraint : NSObject
    {
        internal NSLayoutConstraint(NSLayoutAnchor first, NSLayoutAnchor second) { FirstAnchor = first; SecondAnchor = second; }
        public NSLayoutAnchor FirstAnchor { get; }
        public NSLayoutAnchor SecondAnchor { get; }
        public bool Active { get; set; }
    }

    public class NSColor : NSObject
    {
        NSColor(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
        public static NSColor Red { get; } = new("systemRedColor");
        public static NSColor Green { get; } = new("systemGreenColor");
        public static NSColor Orange { get; } = new("systemOrangeColor");
        public static NSColor Gray { get; } = new("systemGrayColor");
        public static NSColor ControlText { get; } = new("controlTextColor");
    }

    public class NSFont : NSObject
    {
        NSFont(string name, NFloat size) { FontName = name; PointSize = size; }
        public string FontName { get; }
        public NFloat PointSize { get; }
        public static NSFont LabelFontOfSize(NFloat fontSize) => new(".AppleSystemUIFont", fontSize);
    }

    public class NSParagraphStyle : NSObject
    {
        public NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
    }

    public class NSMutableParagraphStyle : NSParagraphStyle { }

    public static class NSStringAttributeKey
    {
        public static NSString ForegroundColor { get; } = new("NSColor");
        public static NSString ParagraphStyle { get; } = new("NSParagraphStyle");
        public static NSString UnderlineStyle { get; } = new("NSUnderline");
    }
}
