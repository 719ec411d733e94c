using AppKit;
using Foundation;
using ObjCRuntime;
using Plugins.Mac;

namespace ManicTime.Mac
{
	public partial class PreferencesView : NSWindow
	{
		#region Constructors
		// Called when created from unmanaged code
		public PreferencesView (NativeHandle handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public PreferencesView (NSCoder coder) : base (coder)
		{
		}

		/// <summary>
		/// Runs after the window is loaded from the interface file and its outlets are connected.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
		#endregion
	}
}
