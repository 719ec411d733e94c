/*
 * Shows a popup with the latest data-sync and tag-sync status from the server status cache, and
 * offers to sync now, open the server page, or act on a sync error. ViewWillAppear refreshes the
 * labels each time the view is shown, and the send button is disabled while a sync is running. The
 * error buttons read the cached error again when clicked and pass it to HandleSyncErrorClick.
 * Every action then calls the close callback, so Initialize must run before any button is clicked.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.Licensing;
using ManicTime.Client.ServerStatus;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Tracker.Synchronization;
using ManicTime.Client.Web.Localization;
using ManicTime.Mac.ConfigurationWizard;
using ManicTime.Client.Tracker.Mac;


namespace ManicTime.Mac
{
	public partial class SendNowViewController : NSViewController
	{
		/// <summary>
		/// Set only by Initialize, not by the constructor, and invoked by every button action to
		/// dismiss the popup.
		/// </summary>
		private Action<NSObject> _closePopupWindow;
		private readonly GlobalAppSettings _globalAppSettings;
		private readonly ErrorService _errorService;
		private readonly IServerCompleteSynchronizationService _serverCompleteSynchronizationService;
		private readonly ServerStatusCache _serverStatusCache;
		private readonly ConfigurationWizardWindowController _configurationWizardWindowController;

		#region Constructors

		// Called when created from unmanaged code
		public SendNowViewController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SendNowViewController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public SendNowViewController (ServerStatusCache serverStatusCache, GlobalAppSettings globalAppSettings, ErrorService errorService, IServerCompleteSynchronizationService serverCompleteSynchronizationService, ConfigurationWizardWindowController configurationWizardWindowController) : base ("SendNowView", NSBundle.MainBundle)
		{
			_globalAppSettings = globalAppSettings;
			_errorService = errorService;
			_serverCompleteSynchronizationService = serverCompleteSynchronizationService;
			_serverStatusCache = serverStatusCache;
			_configurationWizardWindowController = configurationWizardWindowController;
		}

		public void Initialize(Action<NSObject> closePopupWindow)
		{
			_closePopupWindow = closePopupWindow;
		}
		
		#endregion

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();

			// The labels are set only here, so they show the cache as it was when the view
			// appeared.
			var viewItem = _serverStatusCache.GetServerStatusViewItem(HardcodedWebClientTranslation.Instance);

			SetStatusLabel(lblSentAt, btnSendDataError, viewItem.DataSync.InProgress, viewItem.DataSync.SentAgoText, viewItem.DataSync.Error);		
			SetStatusLabel(lblTagsSyncedAt, btnTagSyncError, viewItem.TagSync.InProgress, viewItem.TagSync.SentAgoText, viewItem.TagSync.Error);		
			// Blocks starting a second sync from this popup while the cached status reports one in
			// progress.
			SendNowButton.Enabled = viewItem.IsSynchronizing() == false;
		}
		
		/// <summary>
		/// In-progress takes priority over an error. A sync running after a failed one shows
		/// "Syncing..." with the error button hidden. Only a finished sync with an error shows red
		/// text and the button.
		/// </summary>
		private void SetStatusLabel(NSTextField label, NSButton errorButton, bool inProgress, string text, Exception error)
		{
			if (inProgress)
			{
				label.TextColor = NSColor.ControlText;
				errorButton.Hidden = true;
				label.StringValue = "Syncing...";
			}
			else if (error != null)
			{
				label.TextColor = NSColor.Red;

				// Unauthorized gets its own text because clicking the error button then opens the
				// wizard for credentials.
				label.StringValue = error is UnauthorizedException 
					? "Reenter credentials" 
					: "Error syncing";
				
				errorButton.Hidden = false;
			}
			else
			{
				label.TextColor = NSColor.ControlText;
				errorButton.Hidden = true;
				label.StringValue = text;
			}
		}
		
		/// <summary>
		/// Throws InvalidCastException if the loaded view is not a SendNowView.
		/// </summary>
		public new SendNowView View {
			get {
				return (SendNowView)base.View;
			}
		}
		
		private void HandleSyncErrorClick(Exception error, NSObject sender)
		{
			// A null error matches neither branch, so the click only closes the popup. This
			// happens if the error cleared after the label was drawn.
			if (error is UnauthorizedException)
			{
				_configurationWizardWindowController.ShowWindow(ConfigurationMode.ClosableUpdate, ConfigurationOpenReason.CredentialsRequired, LicenseStatus.OfflineLicenseEnabled, sender);
			}
			else if (error != null)
			{
				_errorService.ShowError(error, false);
			}

			_closePopupWindow(sender);
		}

		partial void OnGoToServer(NSObject sender)
		{
			var snapshot = _globalAppSettings.GetSnapshot();
			
			var publishServer = snapshot.GetServer();
			// With no server configured nothing is synced or opened, but the popup still closes.
			if (publishServer != null)
			{
				Task.Run(() =>
				{
					// Runs off the UI thread, so waiting for the sync to finish delays opening the
					// server page until the server holds the latest data, without freezing the
					// popup. A failed sync still opens the page, and its error is logged.
					try
					{
						_serverCompleteSynchronizationService.SynchronizeServerAsync(publishServer.Id, CancellationToken.None).Wait();
					}
					finally
					{
						NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(new Uri(publishServer.Url).ToString()));
					}
				}).Forget();
			}
			
			_closePopupWindow(sender);
		}

		partial void OnSendDataError(NSObject sender)
		{
			// The error is taken from the cache at click time, so it may differ from the one shown
			// when the view appeared.
			var error = _serverStatusCache.GetServerStatusViewItem(HardcodedWebClientTranslation.Instance).DataSync.Error;

			HandleSyncErrorClick(error, sender);
		}

		partial void OnSendNowClick(NSObject sender)
		{
			// The sync is not awaited, so the popup closes at once while the sync continues in the
			// background.
			_serverCompleteSynchronizationService.SynchronizeServerAsync(_globalAppSettings.GetSnapshot().GetServer().Id, CancellationToken.None).Forget();
			_closePopupWindow(sender);
		}

		partial void OnTagSyncError(NSObject sender)
		{
			var error = _serverStatusCache.GetServerStatusViewItem(HardcodedWebClientTranslation.Instance).TagSync.Error;

			HandleSyncErrorClick(error, sender);
		}
	}
}
