namespace ManicTime.Client;

public static partial class License
{
}
