using AppKit;
using Foundation;
using ObjCRuntime;

namespace ManicTime.Mac;

/// <summary>
/// The Objective-C name registered here must match the class name the XIB refers to.
/// </summary>
[Register("ExportDataView")]
public class ExportDataView : NSWindow
{
    #region Constructors

    // Called when created from unmanaged code
    public ExportDataView(NativeHandle handle) : base(handle)
    {
    }

    // Called when created directly from a XIB file
    [Export("initWithCoder:")]
    public ExportDataView(NSCoder coder) : base(coder)
    {
    }

    #endregion

    public override void AwakeFromNib()
    {
        base.AwakeFromNib();
    }
}
