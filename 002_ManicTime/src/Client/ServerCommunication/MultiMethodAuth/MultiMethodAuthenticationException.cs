namespace ManicTime.Client.ServerCommunication.MultiMethodAuth;

public partial class MultiMethodAuthenticationException
{
}
