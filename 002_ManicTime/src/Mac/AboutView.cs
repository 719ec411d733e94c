using System.Linq;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace ManicTime.Mac
{
    public partial class AboutView : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public AboutView(NativeHandle handle) : base(handle)
        {
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AboutView(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Outlets are connected once the nib has loaded, so setup that uses them belongs after
        /// base.AwakeFromNib.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        #endregion
    }
}
