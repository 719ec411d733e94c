namespace ManicTime.Client.ServerCommunication.V3;

public class ServerVersionNotSupportedException : Exception
{
    /// <summary>
    /// Tags the exception with an error code under ExceptionInfo.ErrorCodeKey.
    /// </summary>
    public ServerVersionNotSupportedException(string message) : base(message) =>
        Data[ExceptionInfo.ErrorCodeKey] = "ServerVersionNotSupported";
}
