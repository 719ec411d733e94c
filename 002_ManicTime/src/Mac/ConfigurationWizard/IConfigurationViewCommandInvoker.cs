namespace ManicTime.Mac.ConfigurationWizard;

/// <summary>A step that drives the wizard's buttons itself.</summary>
public interface IConfigurationViewCommandInvoker
{
    /// <summary>True when the step enables and clicks Next itself.</summary>
    bool OverridesNextCommand { get; }

    /// <summary>Shown on the progress overlay while the step runs; null for none.</summary>
    string RefreshingMessage => null;

    void SetInvokeCommands(Action<bool> setIsRefreshing, ref EventHandler onTaskCancel, Action<Action<NSButton>> invokeNextCommand, Action<Action<NSButton>> invokeCancelCommand);
}
