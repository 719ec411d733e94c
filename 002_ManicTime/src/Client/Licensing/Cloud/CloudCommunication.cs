namespace ManicTime.Client.Licensing.Cloud;

public partial class CloudCommunication
{
}
