namespace ManicTime.Client;

public partial class SharedComponent
{
}
