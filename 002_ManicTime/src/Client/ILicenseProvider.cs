namespace ManicTime.Client;

public partial interface ILicenseProvider
{
}
