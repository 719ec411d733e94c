/*
 * Lets an implementer expose an optional, nullable custom configuration response action.
 */
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

namespace ManicTime.Mac.ConfigurationWizard;

public interface IOverrideResponseAction
{
    ConfigurationResponseAction? CustomResponseAction { get; }
}
