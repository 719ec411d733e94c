/*
 * Custom AppKit view registered with the Objective-C runtime, constructible from a native handle
 * or from an archived interface.
 */
using System;
using Foundation;
using ObjCRuntime;
using AppKit;
using CoreGraphics;

namespace ManicTime.Mac
{
	[Register (nameof(SendNowView))]
	public class SendNowView : NSView
	{
		public SendNowView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public SendNowView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		void Initialize ()
		{
		}
	}
}
