namespace ManicTime.Client.Licensing.LicenseWindowPublishing;

public class LicenseWindowClosedEvent
{
}
