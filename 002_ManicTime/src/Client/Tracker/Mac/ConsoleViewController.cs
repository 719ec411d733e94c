/*
 * Controls a read-only console window that shows buffered console-writer entries as colored rich
 * text. The window is loaded from the ConsoleView nib. When it wakes, AwakeFromNib walks the
 * entries of ConsoleWriterOutput, converts each with EntryToConsoleString and appends it to the
 * text view. Closing through the OnClose action hides and disposes the window, disposes the
 * controller and then asks the application controller to exit.
 */
using System;
using Foundation;
using AppKit;
using ManicTime.Client.ApplicationControlling;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using System.Linq;

namespace ManicTime.Client.Tracker.Mac
{
    [Register ("ConsoleViewController")]
    public class ConsoleViewController : NSWindowController
    {
        /// <summary>
        /// Only the constructor that takes an application controller sets this; the handle and
        /// coder constructors leave it null, and OnClose relies on it to exit.
        /// </summary>
        private readonly IApplicationController _applicationController;

        [Outlet]
        NSScrollView tbOutput { get; set; }

        [Outlet]
        NSTextView tvOutput { get; set; }

        /// <summary>
        /// The window is hidden before it is disposed, and exit is requested only after both the
        /// window and the controller are disposed.
        /// </summary>
        [Action ("OnClose:")]
        void OnClose (NSObject sender) {
            //Sending app to the background. Disposing Window == background
            Window.OrderOut (this);
            Window.Dispose ();
            //Modal Method stops when closing window. We need to dispose this Window Controller.
            base.Dispose ();
            //Application Exit
            _applicationController.ExitAsync();
        }

        void ReleaseDesignerOutlets ()
        {
            if (tbOutput != null) {
                tbOutput.Dispose ();
                tbOutput = null;
            }
            if (tvOutput != null) {
                tvOutput.Dispose ();
                tvOutput = null;
            }
        }

        #region Output

        /// <summary>
        /// Must be assigned before the window loads, because AwakeFromNib enumerates its Entries
        /// without a null check.
        /// </summary>
        public MemoryConsoleWriterOutput ConsoleWriterOutput { get; set; }

        #endregion

        #region Constructors

        // Called when creating from xib
        public ConsoleViewController (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        // Called when created from unmanaged code
        [Export ("initWithCoder:")]
        public ConsoleViewController (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        public ConsoleViewController (IApplicationController applicationController) : base ("ConsoleView")
        {
            _applicationController = applicationController;
            Initialize ();
        }

        void Initialize ()
        {
        }

        #endregion

        #region Properties

        public new ConsoleView Window => (ConsoleView)base.Window;

        #endregion

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
            tvOutput.RichText = true;
            foreach (var entry in ConsoleWriterOutput.Entries) {
                tvOutput.TextStorage.Append (EntryToConsoleString (entry));
            }
            // Editing is turned off only after all entries are in the text storage.
            tvOutput.Editable = false;
        }

        private NSMutableAttributedString EntryToConsoleString (MemoryConsoleWriterEntry entry)
        {
            // For example, entry "Saved" with WriteLine becomes "Saved" followed by
            // Environment.NewLine; any other line ending adds nothing.
            var str = entry.Entry + (entry.LineEnding == ConsoleLineEnding.WriteLine ? Environment.NewLine : "");
            NSColor color;
            switch (entry.EntryType) {
                case ConsoleWriterEntryType.Warning:
                    color = NSColor.Orange;
                    break;
                case ConsoleWriterEntryType.Success:
                    color = NSColor.Green;
                    break;
                case ConsoleWriterEntryType.Error:
                    color = NSColor.Red;
                    break;
                default:
                    // Entry types other than warning, success and error use the system control
                    // text color.
                    color = NSColor.ControlText;
                    break;
            }
            var mutable = new NSMutableAttributedString (str);
            // The range covers the whole string; string.Length and NSString lengths are both
            // counted in UTF-16 units, so the two match.
            mutable.AddAttribute (NSStringAttributeKey.ForegroundColor, color, new NSRange (0, str.Length));
            return mutable;
        }
    }

}
