namespace ManicTime.Mac.ConfigurationWizard.ServerCredentialsView;

/// <summary>
/// Both constructors let the runtime create the view from native or archived instances.
/// </summary>
[Register("ServerCredentialsView")]
public class ServerCredentialsView : NSView, IConfigurationWizardView
{
    public ServerCredentialsView(IntPtr handle) : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public ServerCredentialsView(NSCoder coder) : base(coder)
    {
    }
}
