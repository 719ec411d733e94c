using System;
using Foundation;

namespace ManicTime.Mac
{
	[Register ("MainMenuPopup")]
	public class MainMenuPopup : AppKit.NSView
	{
		#region Constructors

		// Called when created from unmanaged code
		public MainMenuPopup (IntPtr handle) : base (handle)
		{
			// Both native construction paths share Initialize, which currently does nothing.
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public MainMenuPopup (Foundation.NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		#endregion
		
		void Initialize ()
		{
		}
	}
}
