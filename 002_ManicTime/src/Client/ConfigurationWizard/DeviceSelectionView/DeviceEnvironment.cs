namespace ManicTime.Client.ConfigurationWizard.DeviceSelectionView;

/// <summary>A device known to the server, offered for publishing as.</summary>
public record DeviceEnvironment(string EnvironmentId, string DisplayName, DateTimeOffset LastUpdateTime);
