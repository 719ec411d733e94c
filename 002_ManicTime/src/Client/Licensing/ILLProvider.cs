namespace ManicTime.Client.Licensing;

public partial interface ILLProvider
{
}
