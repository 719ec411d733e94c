/*
 * A window class registered with the Objective-C name "NiceErrorView". Its constructors let native
 * code wrap an existing handle or decode the window from an archive.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace ManicTime.Mac.SendErrorView;

[Register("NiceErrorView")]
public class NiceErrorView : NSWindow
{
    public NiceErrorView(NativeHandle handle) : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public NiceErrorView(NSCoder coder) : base(coder)
    {
    }

    public override void AwakeFromNib()
    {
        base.AwakeFromNib();
    }
}
