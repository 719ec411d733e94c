// Part of the macOS stand-in: WebKit (no rendering; a loaded http(s) URL on loopback is fetched as a browser would).
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace WebKit
{
    public class WKWebViewConfiguration : NSObject { }
    public class WKWindowFeatures : NSObject { }
    public class WKNavigation : NSObject { }
    public class WKFrameInfo : NSObject { }

    public class WKNavigationAction : NSObject
    {
        public NSUrlRequest Request { get; init; }
        public WKFrameInfo TargetFrame { get; init; }
    }

    public class WKUIDelegate : NSObject
    {
        public virtual WKWebView CreateWebView(WKWebView webView, WKWebViewConfiguration configuration, WKNavigationAction navigationAction, WKWindowFeatures windowFeatures) => null;
    }

    public class WKWebView : AppKit.NSView
    {
        public WKWebView() { }
        public WKWebView(NativeHandle handle) : base(handle) { }
        public WKWebView(NSCoder coder) : base(coder) { }
        public WKWebView(CGRect frame, WKWebViewConfiguration configuration) : base(frame) { }

        public WKUIDelegate UIDelegate { get; set; }
        public NSUrl Url { get; private set; }
        /// <summary>The HTML last given to LoadHtmlString (null after LoadRequest).</summary>
        public string HtmlString { get; private set; }

        public WKNavigation LoadRequest(NSUrlRequest request)
        {
            Url = request.Url;
            HtmlString = null;
            AppKit.NSApplication.Log("web view loads " + request.Url);
            AppKit.StandInBrowser.Visit(request.Url);
            return new WKNavigation();
        }

        public WKNavigation LoadHtmlString(NSString htmlString, NSUrl baseUrl)
        {
            HtmlString = htmlString;
            Url = baseUrl;
            return new WKNavigation();
        }
    }
}
