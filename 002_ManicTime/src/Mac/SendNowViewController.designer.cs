// WARNING
//
// This file has been generated automatically by Rider IDE
//   to store outlets and actions made in Interface Builder.
// If it is removed, they won't be properly connected again, and might get detached from the respective component.
using Foundation;

namespace ManicTime.Mac
{
	[Register ("SendNowViewController")]
	partial class SendNowViewController
	{
		[Outlet]
		AppKit.NSButton btnSendDataError { get; set; }

		[Outlet]
		AppKit.NSButton btnTagSyncError { get; set; }

		[Outlet]
		AppKit.NSTextField lblSentAt { get; set; }

		[Outlet]
		AppKit.NSTextField lblTagsSyncedAt { get; set; }

		[Outlet]
		AppKit.NSButton SendNowButton { get; set; }
		
		[Action ("OnGoToServer:")]
		partial void OnGoToServer (Foundation.NSObject sender);
		
		[Action ("OnSendDataError:")]
		partial void OnSendDataError (Foundation.NSObject sender);
		
		[Action ("OnSendNowClick:")]
		partial void OnSendNowClick (Foundation.NSObject sender);
		
		[Action ("OnTagSyncError:")]
		partial void OnTagSyncError (Foundation.NSObject sender);
		
		void ReleaseDesignerOutlets ()
		{
			if (btnSendDataError != null) {
				btnSendDataError.Dispose ();
				btnSendDataError = null;
			}

			if (btnTagSyncError != null) {
				btnTagSyncError.Dispose ();
				btnTagSyncError = null;
			}

			if (lblSentAt != null) {
				lblSentAt.Dispose ();
				lblSentAt = null;
			}

			if (lblTagsSyncedAt != null) {
				lblTagsSyncedAt.Dispose ();
				lblTagsSyncedAt = null;
			}

			if (SendNowButton != null) {
				SendNowButton.Dispose ();
				SendNowButton = null;
			}
		}
	}
}
