namespace ManicTime.Client.Licensing.LicenseWindowPublishing;

public partial class LicenseWindowClosedEvent
{
}
