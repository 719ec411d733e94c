namespace ManicTime.Client.Licensing;

public partial interface ILR
{
}
