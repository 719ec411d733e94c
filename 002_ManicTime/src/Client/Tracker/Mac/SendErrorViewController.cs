/*
 * Shows an exception in a window, lets the user add an email and a comment, and sends them as an
 * error report through ErrorReportService. The owner constructs the controller and calls Init with
 * the exception. When the nib loads, AwakeFromNib fills the fields and hooks WillClose. While the
 * report is saved the Send button is disabled; on success the email is stored in global settings
 * and the window closes. When exitOnClose is set, closing also asks the application controller to
 * exit.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ErrorReports;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.SystemInformation;
using Foundation;
using ManicTime.Client.ApplicationControlling;
using ManicTime.Client.Licensing;
using ManicTime.Mac;

namespace ManicTime.Client.Tracker.Mac;

[Register ("SendErrorViewController")]
public class SendErrorViewController : NSWindowController
{ 
	private readonly GlobalAppSettings _globalAppSettings; 
	private Exception? _exception; 
	private bool _exitOnClose = true; 
	private readonly ILR? _lr;
	private readonly ErrorReportService _errorReportService; 
	private readonly IApplicationController _applicationController;

	[Outlet]
	NSProgressIndicator ctrlProgressIndicator { get; set; }

	[Outlet]
	NSScrollView tbComment { get; set; }

	[Outlet]
	NSTextField tbEmail { get; set; }

	[Outlet]
	NSScrollView tbError { get; set; }
 
	public SendErrorViewController (nint handle) : base (handle) 
	{ 
		Initialize (); 
	} 
 
	[Export("initWithCoder:")]
	public SendErrorViewController (NSCoder coder) : base (coder) 
	{ 
		Initialize (); 
	} 
 
	public SendErrorViewController (
		GlobalAppSettings globalAppSettings, 
		IApplicationController applicationController,
		Func<ILR>? lr = null,
		Func<ErrorReportService>? createErrorReportService = null) : base("SendErrorView")
	{ 
		// If the license factory throws, the error is only logged, _lr stays null and the report
		// sends an empty license string.
		try 
		{ 
			_lr = lr?.Invoke();
		} 
		catch (Exception ex) 
		{ 
			ApplicationLog.WriteError(ex);
		} 
 
		// If the supplied factory throws, the error is logged and a default ErrorReportService is
		// used instead, so a service is always assigned.
		try 
		{ 
			_errorReportService = createErrorReportService?.Invoke() 
				?? new ErrorReportService(); 
		} 
		catch (Exception ex) 
		{ 
			ApplicationLog.WriteError(ex); 
 
			_errorReportService = new ErrorReportService(); 
		} 
 
		_applicationController = applicationController;
 
		_globalAppSettings = globalAppSettings; 
 
		Initialize (); 
	} 
 
	void Initialize() 
	{ 
	} 

	/// <summary>
	/// Must run before the window loads, because AwakeFromNib dereferences _exception without a
	/// null check.
	/// </summary>
	public void Init(Exception exception, bool exitOnClose)
	{
		_exception = exception;
		_exitOnClose = exitOnClose;
	}
 
	public new SendErrorView Window => (SendErrorView)base.Window!;
 
	public override void AwakeFromNib () 
	{ 
		base.AwakeFromNib ();

		// An address saved by an earlier report (see SaveEmail) prefills the field; an empty or
		// missing value leaves the field as designed.
		var email = _globalAppSettings.GetSnapshot().Get("errorReports.email");
		if (!string.IsNullOrEmpty(email))
		{
			tbEmail.StringValue = email;
		}
 
		var textView = (NSTextView)tbError.DocumentView!;
		textView.Value = _exception!.ToString();
		textView.Editable = false;

		// Every close runs this handler, which exits the app if requested and then disposes the
		// controller.
		Window.WillClose += (_, _) => 
		{ 
			if (_exitOnClose)
			{
				_applicationController.ExitAsync().Forget();
			}

			Dispose();
		}; 
	}

	[Action("OnCancel:")]
	private void OnCancel (NSObject sender) 
	{ 
		Window.Close (); 
 
		if (_exitOnClose)
		{
			_applicationController.ExitAsync();
		}
	}

	[Action("OnSend:")]
	private void OnSend (NSObject sender) 
	{ 
		SendErrorReport((NSButton)sender).Forget();
	}
 
	async Task SendErrorReport(NSButton sendButton) 
	{ 
		sendButton.Enabled = false; 
 
		// On a failed save the progress indicator hides, the button is enabled again and a message
		// box appears; the window stays open so the user can retry.
		try 
		{ 
			ctrlProgressIndicator.Hidden = false; 
 
			await _errorReportService.SaveAsync( 
				ExceptionInfo.Create(_exception)!.MustNotBeNull("ExceptionInfo.Create(_exception)"),
				$"M{SystemInfo.Current.ApplicationVersion}", 
				tbEmail.StringValue, 
				((NSTextView)tbComment.DocumentView!.MustNotBeNull("tbComment.DocumentView")).Value,
				_lr?.GetLicenseString() ?? string.Empty,
				CancellationToken.None); 
		} 
		catch (Exception ex) 
		{ 
			ApplicationLog.WriteError(ex); 
			ctrlProgressIndicator.Hidden = true; 
			sendButton.Enabled = true; 
 
			WindowHelper.ShowMessageBox("The error report was not sent", ex.Message); 
 
			return; 
		} 
 
		// A failure to remember the email is only logged and does not stop the window from
		// closing.
		try
		{
			await SaveEmail(tbEmail.StringValue); 
		}
		catch (Exception ex)
		{
			ApplicationLog.WriteError(ex);
		}

		ctrlProgressIndicator.Hidden = true; 
		Window.Close(); 

		if (_exitOnClose)
		{
			_applicationController.ExitAsync().Forget();
		}
	}

	async Task SaveEmail(string email)
	{
		// An empty email writes nothing, so an address already stored is never cleared here.
		if (_globalAppSettings == null || string.IsNullOrEmpty(email))
		{
			return;
		}

		IGlobalAppSettingsUpdater updater = await _globalAppSettings.GetUpdaterAsync(CancellationToken.None);

		// The updater is disposed only after the commit finishes.
		using (updater)
		{
			updater.Update("errorReports.email", email, UpdateOptions.AvoidAutoTimestamp);
			await updater.CommitAsync(CancellationToken.None);
		}
	}

	/// <summary>
	/// Disposes each designer outlet that is set and clears its property.
	/// </summary>
	void ReleaseDesignerOutlets()
	{
		if (tbComment != null)
		{
			tbComment.Dispose();
			tbComment = null!;
		}

		if (tbEmail != null)
		{
			tbEmail.Dispose();
			tbEmail = null!;
		}

		if (tbError != null)
		{
			tbError.Dispose();
			tbError = null!;
		}

		if (ctrlProgressIndicator != null)
		{
			ctrlProgressIndicator.Dispose();
			ctrlProgressIndicator = null!;
		}
	}
} 
