using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

namespace ManicTime.Client.ConfigurationWizard.CloudCredentialsView;

/// <summary>
/// Adds no members; ConfigureCredentialsView serves this view when Source is Cloud.
/// </summary>
public interface ICloudCredentialsConfigurationView : IConfigurationView
{
}
