/*
 * Shows a status line and an error-details button in the configuration wizard: Attach binds the
 * two controls, SetStatus stores text and an optional exception, and Apply redraws both. Attach
 * must run before SetStatus because Apply writes to the attached controls.
 */
using AppKit;
using ManicTime.Client.Tracker.Mac;

namespace ManicTime.Mac.ConfigurationWizard;

public class ConfigurationStatusPresenter(
    ErrorService errorService)
{
    private NSTextField _labelStatus;
    private NSButton _btnErrorDetails;
    private string _statusText;
    private Exception _lastException;

    public void Attach(
        NSTextField labelStatus,
        NSButton btnErrorDetails)
    {
        _labelStatus = labelStatus;
        _btnErrorDetails = btnErrorDetails;
        // Apply runs before the click handler is subscribed, so the controls already match any
        // status set earlier.
        Apply();
        _btnErrorDetails.Activated += BtnErrorDetailsOnActivated;
    }

    public void Detach()
    {
        _btnErrorDetails.Activated -= BtnErrorDetailsOnActivated;
    }

    public void SetStatus(string statusText = null, Exception exception = null)
    {
        _statusText = statusText;
        _lastException = exception;
        Apply();
    }

    private void Apply()
    {
        _labelStatus.StringValue = _statusText ?? string.Empty;
        // The label is hidden only when the text is null, so an empty string still leaves an empty
        // label visible.
        _labelStatus.Hidden = _statusText == null;
        _btnErrorDetails.Hidden = _lastException == null;
    }
    
    private void BtnErrorDetailsOnActivated(object sender, EventArgs e)
    {
        if (_lastException != null)
        {
            errorService.ShowError(_lastException, false);
        }
    }
}
