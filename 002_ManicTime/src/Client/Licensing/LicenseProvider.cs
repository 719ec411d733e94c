namespace ManicTime.Client.Licensing;

public class LicenseProvider : ILicenseProvider
{
}
