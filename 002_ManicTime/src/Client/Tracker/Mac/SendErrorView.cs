/*
 * Window class registered with the Objective-C runtime as SendErrorView; both native construction
 * paths, from a handle or from a coder, call an empty Initialize hook.
 */
using Foundation;
using AppKit;
using ObjCRuntime;

namespace ManicTime.Client.Tracker.Mac
{
    [Register ("SendErrorView")]
    public class SendErrorView : NSWindow
    {
        public SendErrorView (NativeHandle handle) : base (handle)
        {
            Initialize ();
        }

        [Export ("initWithCoder:")]
        public SendErrorView (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        void Initialize ()
        {
        }

        void ReleaseDesignerOutlets ()
        {
        }
    }
}
