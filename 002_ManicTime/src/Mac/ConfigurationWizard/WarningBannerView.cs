namespace ManicTime.Mac.ConfigurationWizard;

/// <summary>A one-line warning across the top of a step.</summary>
public class WarningBannerView : NSView
{
    private readonly NSTextField _label;

    public WarningBannerView(CGRect frame) : base(frame)
    {
        // The label takes the banner's bounds at creation. Being neither editable nor selectable,
        // it only displays Text.
        _label = new NSTextField(Bounds)
        {
            Editable = false,
            Selectable = false,
            Bordered = false,
            TextColor = NSColor.Orange,
        };
        AddSubview(_label);
    }

    public string Text
    {
        get => _label.StringValue;
        set => _label.StringValue = value;
    }
}
