namespace ManicTime.Client.Licensing;

public partial class CreateLicense
{
}
