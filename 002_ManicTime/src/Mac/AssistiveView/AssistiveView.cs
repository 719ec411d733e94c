/*
 * An NSWindow subclass registered with the Objective-C runtime as AssistiveView; it adds only the
 * handle and coder constructors and an AwakeFromNib that just calls the base.
 */
using AppKit;
using Foundation;

namespace ManicTime.Mac.AssistiveView;

[Register("AssistiveView")]
public class AssistiveView : NSWindow
{
    public AssistiveView(ObjCRuntime.NativeHandle handle) : base(handle)
    {
    }

    [Export ("initWithCoder:")]
    public AssistiveView (NSCoder coder) : base (coder)
    {
    }
    
    public override void AwakeFromNib()
    {
        base.AwakeFromNib();
    }
}
