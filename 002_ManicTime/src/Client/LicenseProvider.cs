namespace ManicTime.Client;

public partial class LicenseProvider
{
}
