namespace ManicTime.Client.ServerCommunication.V3;

public class ServerVersionNotSupportedException(string message) : Exception(message);
