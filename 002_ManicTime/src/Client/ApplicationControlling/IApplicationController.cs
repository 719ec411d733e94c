namespace ManicTime.Client.ApplicationControlling;

/// <summary>Runs the client for the app's lifetime and ends it.</summary>
public interface IApplicationController
{
    /// <summary>True when tracking runs; false when the run ended in console output only.</summary>
    Task<bool> RunAsync(string[] args);

    Task ExitAsync();

    event EventHandler Exited;
}
