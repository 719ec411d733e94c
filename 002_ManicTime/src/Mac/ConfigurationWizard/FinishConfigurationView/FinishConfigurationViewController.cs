/*
 * Runs the wizard's final step on macOS. ConfigureAsync asks ConfigurationService for the
 * finish-view state, buttons and response action. A license error in that state is shown in a
 * message box on the main thread and ends the step by throwing a cancellation. Otherwise the step
 * is either skipped or loaded with the returned buttons. ConfirmAsync passes the state through
 * unchanged.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ManicTime.Mac.ConfigurationWizard.LocalLicenseView;

namespace ManicTime.Mac.ConfigurationWizard.FinishConfigurationView;

[Register ("FinishConfigurationViewController")]
public class FinishConfigurationViewController : NSViewController, IFinishConfigurationView
{
    /// <summary>
    /// Set only by the constructor that takes a service; ConfigureAsync reads it.
    /// </summary>
    readonly ConfigurationService _configurationService;
        
    public FinishConfigurationViewController (IntPtr handle) : base (handle)
    {
        Initialize ();
    }

    [Export ("initWithCoder:")]
    public FinishConfigurationViewController (NSCoder coder) : base (coder)
    {
        Initialize ();
    }

    /// <summary>
    /// Loads the view from the nib named FinishConfigurationView in the main bundle.
    /// </summary>
    public FinishConfigurationViewController(ConfigurationService configurationService) : base("FinishConfigurationView", NSBundle.MainBundle)
    {
        _configurationService = configurationService;
        Initialize();
    }
        
    void Initialize ()
    {
            
    }

    /// <summary>
    /// Hides the base View with a typed cast to the registered view class.
    /// </summary>
    new public FinishConfigurationView View => (FinishConfigurationView)base.View;
        
    public override void ViewWillAppear()
    {
        base.ViewWillAppear();
        // Reset every time the view is about to appear.
        labelConfigurationResult.StringValue = "ManicTime configuration has successfully completed";
    }

    public async Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
    {
        // ConfigureAwait(false) lets the rest of the method run off the main thread, so UI work
        // below goes through InvokeOnMainThread.
        var (newState, newButtons, configurationResponseAction) = await _configurationService.ConfigureFinishConfigurationViewAsync(state, cancellationToken).ConfigureAwait(false);
            
        if (newState.FinishViewPreferences.LicenseError is { } licenseError)
        {
            var errorMessage = licenseError.GetLicenseErrorText();
            InvokeOnMainThread(() => WindowHelper.ShowMessageBox("Invalid license", errorMessage));
            
            // Throws with the error text so the caller sees cancellation instead of a result.
            throw new TaskCanceledException(errorMessage, null, cancellationToken);
        }
            
        // Checked only after the license check, so a license error wins over Skip.
        if (newState.FinishViewPreferences.Skip)
        {
            return ViewConfigurationResult.Skip;
        }

        return ViewConfigurationResult.LoadWithConfiguration(newButtons, configurationResponseAction);
    }

    public Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
    {
        return Task.FromResult(state);
    }

    [Outlet]
    NSTextField labelConfigurationResult { get; set; }

    /// <summary>
    /// Disposes the outlet and clears the reference so it cannot be touched afterwards.
    /// </summary>
    void ReleaseDesignerOutlets ()
    {
        if (labelConfigurationResult != null) {
            labelConfigurationResult.Dispose ();
            labelConfigurationResult = null;
        }
    }
}
