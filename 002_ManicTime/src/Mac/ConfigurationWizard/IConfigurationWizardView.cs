namespace ManicTime.Mac.ConfigurationWizard;

/// <summary>Marks a step's root view, so the shell can remove it when the step changes.</summary>
public interface IConfigurationWizardView
{
}
