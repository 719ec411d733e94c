namespace ManicTime.Client.ConfigurationWizard.AuthMethodSelectionView;

public class AuthMethodSelectionViewPreferences
{
    public bool Skip { get; init; }
    /// <summary>
    /// Set when settings do not allow the server entry to be updated.
    /// </summary>
    public bool UserDefinedInDeploymentFile { get; init; }
}
