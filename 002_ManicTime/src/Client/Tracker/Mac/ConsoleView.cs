/*
 * Window class registered with the Objective-C runtime as ConsoleView; both native construction
 * paths, from a handle or from a coder, run the empty Initialize hook.
 */
using Foundation;
using AppKit;
using ObjCRuntime;

namespace ManicTime.Client.Tracker.Mac
{
    [Register ("ConsoleView")]
    public class ConsoleView : NSWindow
    {
        public ConsoleView (NativeHandle handle) : base (handle)
        {
            Initialize ();
        }

        [Export ("initWithCoder:")]
        public ConsoleView (NSCoder coder) : base (coder)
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
