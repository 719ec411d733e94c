using ManicTime.Client.Licensing;

namespace ManicTime.Client.ConfigurationWizard.FinishConfigurationView;

public class FinishViewPreferences
{
    public bool Skip { get; init; }
    /// <summary>
    /// Null when there is no license error to show.
    /// </summary>
    public LicenseError? LicenseError { get; init; }
}
