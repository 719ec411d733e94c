namespace ManicTime.Mac.ConfigurationWizard;

/// <summary>Covers the parent view while a step works: a message and, when cancellable, a Cancel button.</summary>
public class ProgressOverlay : NSView
{
    private readonly NSTextField _label;
    private readonly NSButton _cancelButton;

    public event EventHandler OnProgressCancelled;

    /// <summary>
    /// Sized to the parent's bounds at construction and added to it at once, hidden until
    /// SetRefreshing(true).
    /// </summary>
    public ProgressOverlay(NSView parent) : base(parent.Bounds)
    {
        _label = new NSTextField(new CGRect(0, Bounds.Height / 2, Bounds.Width, 20))
        {
            Editable = false,
            Selectable = false,
            Bordered = false,
            DrawsBackground = false,
        };
        // The 80-wide button is centered horizontally, 40 points below the label's line.
        _cancelButton = new NSButton(new CGRect(Bounds.Width / 2 - 40, Bounds.Height / 2 - 40, 80, 30)) { Title = "Cancel" };
        _cancelButton.Activated += (_, _) => OnProgressCancelled?.Invoke(this, EventArgs.Empty);
        AddSubview(_label);
        AddSubview(_cancelButton);
        Hidden = true;
        _cancelButton.Hidden = true;
        parent.AddSubview(this);
    }

    /// <summary>
    /// Shows or hides only the Cancel button; SetRefreshing sets the overlay's own visibility.
    /// </summary>
    public bool IsCancellable
    {
        get => !_cancelButton.Hidden;
        set => _cancelButton.Hidden = !value;
    }

    public void SetRefreshing(bool isRefreshing, string message)
    {
        _label.StringValue = message ?? string.Empty;
        Hidden = !isRefreshing;
    }

    protected override void Dispose(bool disposing)
    {
        // The overlay leaves its parent only on explicit disposal.
        if (disposing)
            RemoveFromSuperview();
        base.Dispose(disposing);
    }
}
