namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

/// <summary>
/// Whether a request moves the wizard on or cancels the current step.
/// </summary>
public enum ConfigurationRequestAction
{
    MakeNextStep,
    CancelStep,
}
