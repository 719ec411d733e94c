namespace ManicTime.Client.ApplicationControlling;

public partial class UserControlBase
{
}
