namespace Finkit.ManicTime.Shared;

public static class UrlTool
{
    public static string ShortenUrl(Uri uri) => throw new NotImplementedException("issue 4");

    public static string ParseName(Uri uri) => throw new NotImplementedException("issue 4");
}
