using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

namespace ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;

public class ConfigurationSourceViewPreferences
{
    /// <summary>
    /// Why the source view opens: the first run, or a trial that has ended or is ending.
    /// </summary>
    public enum ConfigurationSourceContext
    {
        Initial,
        TrialLicenseExpired,
        ApproachingTrialsEnd,
    }

    public ConfigurationSourceContext Context { get; init; }
    /// <summary>
    /// Each flag disables one source option, independently of the others.
    /// </summary>
    public bool DisableLocalSourceOption { get; init; }
    public bool DisableServerSourceOption { get; init; }
    public bool DisableCloudSourceOption { get; init; }
    public bool Skip { get; init; }
    public ConfigurationSource? PredeterminedConfigurationSource { get; init; }
}
