namespace ManicTime.Client.ServerCommunication.MultiMethodAuth;

/// <summary>
/// Thrown when the web sign-in fails or the server names no authority.
/// </summary>
public class MultiMethodAuthenticationException(string message, Exception? innerException = null) : Exception(message, innerException);
