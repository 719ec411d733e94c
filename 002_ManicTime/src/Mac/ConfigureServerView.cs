/*
 * Custom AppKit view registered with the Objective-C runtime so an interface file can create it,
 * either from a native handle or when unarchived.
 */
using System;
using Foundation;
using ObjCRuntime;
using AppKit;
using CoreGraphics;

namespace ManicTime.Mac
{
    [Register(nameof(ConfigureServerView))]
    public class ConfigureServerView : NSView
    {
        public ConfigureServerView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ConfigureServerView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Both constructors call this, so any shared setup added here runs however the view was
        /// created.
        /// </summary>
        void Initialize()
        {
        }
    }
}
