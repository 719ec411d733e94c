/*
 * Exposes a native AppKit view class to the Objective-C runtime, with both the native-handle and
 * initWithCoder: archive constructors funnelling into one shared Initialize step.
 */
using AppKit;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.ConfigurationSourceView;

[Register("ConfigurationSourceView")]
public class ConfigurationSourceView : NSView, IConfigurationWizardView
{
    public ConfigurationSourceView(nint handle) : base(handle)
    {
        Initialize();
    }

    [Export("initWithCoder:")]
    public ConfigurationSourceView(NSCoder coder) : base(coder)
    {
        Initialize();
    }

    private void Initialize()
    {
    }
}
