namespace ManicTime.Client.Licensing.Cloud;

public static partial class CloudLicenseWebTokenReader
{
}
