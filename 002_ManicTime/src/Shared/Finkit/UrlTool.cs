namespace Finkit.ManicTime.Shared;

public static partial class UrlTool
{
}
