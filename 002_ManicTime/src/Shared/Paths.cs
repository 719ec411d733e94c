namespace Oblatix.ManicTime.Shared;

public static class Paths
{
    public static string ApplicationDir => AppContext.BaseDirectory;
}
