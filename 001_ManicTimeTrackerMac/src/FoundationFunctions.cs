using System.Runtime.InteropServices;

namespace Plugins.Mac;

public static class FoundationFunctions
{
    /// <summary>
    /// Preflight only reports whether screen capture is allowed; Request may also prompt the user.
    /// </summary>
    [DllImport("/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics")]
    public static extern bool CGPreflightScreenCaptureAccess();

    [DllImport("/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics")]
    public static extern bool CGRequestScreenCaptureAccess();
}
