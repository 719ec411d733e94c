using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

/// <summary>One wizard step: prepares itself from the state, then turns the user's input into the next state.</summary>
public interface IConfigurationView
{
    Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken);

    Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken);
}
