namespace ManicTime.Client.Licensing;

public interface ILicenseProvider
{
}
