namespace ManicTime.Client.ApplicationControlling;

public partial interface IApplicationController
{
}
