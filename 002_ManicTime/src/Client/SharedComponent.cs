namespace ManicTime.Client;

public class SharedComponent
{
}
