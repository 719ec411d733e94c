using AppKit;
using Foundation;
using ManicTime.Client.ApplicationControlling;
using ManicTime.Client.ErrorCodeHandling;
using ManicTime.Client.Tracker;
using ManicTime.Client.Tracker.Mac;
using Oblatix.ManicTime.Shared;
using System;

namespace ManicTime.Mac.SendErrorView
{
    [Register("NiceErrorViewController")]
    public class NiceErrorViewController : AppKit.NSWindowController
    {
        public NiceErrorViewController (nint handle) : base (handle)
        {
        }

        [Export("initWithCoder:")]
        public NiceErrorViewController (NSCoder coder) : base(coder)
        {
        }

        public NiceErrorViewController (Func<SendErrorViewController> sendErrorViewController, IApplicationController applicationController) : base("NiceErrorView")
        {
            this._sendErrorViewController = sendErrorViewController;
            this._applicationController = applicationController;
        }

        private readonly Func<SendErrorViewController> _sendErrorViewController;
        private readonly IApplicationController _applicationController;
        private ErrorCodeResource _errorCodeResource;
        private Exception _exception;

        public void Init(Exception exception, ErrorCodeResource errorCodeResource, bool exitOnClose)
        {
            _errorCodeResource = errorCodeResource;
            _exitOnClose = exitOnClose;
            _exception = exception;
        }

        private bool _exitOnClose = true;

        public override void AwakeFromNib ()
		{
		    base.AwakeFromNib();

            lblErrorDetails.StringValue = _errorCodeResource.Message;
            btnLearnMore.Hidden = _errorCodeResource.HelpUrl == null;
			
			Window.WillClose += (a, b) => {
				if (_exitOnClose)
					_applicationController.ExitAsync().Forget();
				this.Dispose();
			};
		}

		public new NiceErrorView Window
		{
			get
			{
				return (NiceErrorView)base.Window;
			}
		}

        [Outlet]
        AppKit.NSButton btnClose { get; set; }

        [Outlet]
        AppKit.NSButton btnLearnMore { get; set; }

        [Outlet]
        AppKit.NSTextField lblErrorDetails { get; set; }

	    [Action("OnClose:")]
	    private void OnClose(NSObject a)
	    {
	        Window.Close();
		    if (_exitOnClose)
			    _applicationController.ExitAsync();
	    }

	    [Action("OnErrorDetails:")]
	    private void OnErrorDetails(NSObject a)
	    {
		    var window = _sendErrorViewController();
		    window.Init(_exception, false);
		    WindowHelper.OpenTopWindow(window, null);
	    }

	    [Action("OnLearnMore:")]
	    private void OnLearnMore(NSObject a)
	    {
	        if (_errorCodeResource.HelpUrl != null)
                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(new Uri(_errorCodeResource.HelpUrl).ToString()));
	    }

        void ReleaseDesignerOutlets ()
        {
        	if (btnClose != null) {
        		btnClose.Dispose ();
        		btnClose = null;
        	}
        	if (lblErrorDetails != null) {
        		lblErrorDetails.Dispose ();
        		lblErrorDetails = null;
        	}
        	if (btnLearnMore != null) {
        		btnLearnMore.Dispose ();
        		btnLearnMore = null;
        	}
        }
    }
}
