namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

/// <summary>What the wizard does after a step; null means the step's default.</summary>
public enum ConfigurationResponseAction
{
    EditServer,
}
