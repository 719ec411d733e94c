namespace ManicTime;

public partial interface IServiceConfigurator
{
}
