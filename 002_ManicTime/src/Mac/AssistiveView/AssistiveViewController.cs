/*
 * Controls a window that asks the user to grant accessibility access. Both buttons end in
 * CloseWindow, and the settings button first opens the Accessibility privacy pane of System
 * Settings. When the "don't show again" box is checked, that choice is written to the dynamic
 * settings file in the background while the window closes. Closing fires WillClose, which hides
 * and disposes both the window and this controller.
 */
#region

using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;

#endregion

namespace ManicTime.Mac.AssistiveView
{
	#region

	using System;

	using AppKit;

	using Oblatix.ManicTime.Shared.Logging;

	using Foundation;

	#endregion

	[Register("AssistiveViewController")]
	public class AssistiveViewController : NSWindowController
	{
		private readonly GlobalAppSettings _globalAppSettings;

		public AssistiveViewController(IntPtr handle)
		: base(handle)
		{
		}

		[Export("initWithCoder:")]
		public AssistiveViewController(NSCoder coder)
		: base(coder)
		{
		}

		/// <summary>
		/// Only this constructor sets _globalAppSettings; the nib-based constructors leave it null.
		/// </summary>
		public AssistiveViewController(GlobalAppSettings globalAppSettings) :
			base("AssistiveView")
		{
			_globalAppSettings = globalAppSettings;
		}

		[Outlet]
		private NSButton cbDontShowAgain { get; set; }

		//strongly typed window 
		public new AssistiveView Window
		{
			get { return (AssistiveView)base.Window; }
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			// Disposing here ties the controller's lifetime to the window, so nothing may touch
			// Window after Close.
			Window.WillClose += (a, b) =>
			{
				Window.OrderOut(this);
				Window.Dispose();
				Dispose();
			};
		}

		private void CloseWindow()
		{
			if (cbDontShowAgain.State == NSCellStateValue.On)
			{
				// The write is not awaited, so the window closes without waiting for it.
				UpdateDontShowAgainWindowSetting().Forget();
			}

			Window.Close();
		}

		private async Task UpdateDontShowAgainWindowSetting()
		{
			// The checkbox is read here, on the main thread before the window closes; after
			// ConfigureAwait(false) the rest may run off the main thread.
			var dontShowAgain = cbDontShowAgain.State == NSCellStateValue.On;
			using var updater = await _globalAppSettings.GetUpdaterAsync().ConfigureAwait(false);
			updater.Update("tracking.dontShowAccessibilityView", dontShowAgain, UpdateOptions.DynamicSettingsFile);
			await updater.CommitAsync().ConfigureAwait(false);
		}

		[Action("btnOnOpenSettings:")]
		private void btnOnOpenSettings(NSObject a)
		{
			try
			{
				// If this throws, CloseWindow is skipped and the window stays open; the error is
				// only logged.
				NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString("x-apple.systempreferences:com.apple.preference.security?Privacy_Accessibility"));

				CloseWindow();
			}
			catch (Exception e)
			{
				ApplicationLog.WriteError(e);
			}
		}

		[Action("btnOnSkip:")]
		private void btnOnSkip(NSObject a)
		{
			CloseWindow();
		}

		private void ReleaseDesignerOutlets()
		{
			if (cbDontShowAgain != null)
			{
				cbDontShowAgain.Dispose();
				cbDontShowAgain = null;
			}
		}
	}
}
