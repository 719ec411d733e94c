using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

/// <summary>A view's answer to ConfigureAsync: skip it, or show it with these buttons.</summary>
public class ViewConfigurationResult
{
    /// <summary>
    /// Private, so only Skip and LoadWithConfiguration create results: a skipped view never has
    /// buttons, and a shown one always has them.
    /// </summary>
    private ViewConfigurationResult(bool isSkipped, ConfigurationButtons? buttons, ConfigurationResponseAction? responseAction)
    {
        IsSkipped = isSkipped;
        Buttons = buttons;
        ResponseAction = responseAction;
    }

    public bool IsSkipped { get; }
    public ConfigurationButtons? Buttons { get; }
    public ConfigurationResponseAction? ResponseAction { get; }

    /// <summary>
    /// One shared instance with no buttons and no response action.
    /// </summary>
    public static ViewConfigurationResult Skip { get; } = new(true, null, null);

    /// <summary>
    /// The view is shown. responseAction may be null.
    /// </summary>
    public static ViewConfigurationResult LoadWithConfiguration(ConfigurationButtons buttons, ConfigurationResponseAction? responseAction)
        => new(false, buttons, responseAction);
}
