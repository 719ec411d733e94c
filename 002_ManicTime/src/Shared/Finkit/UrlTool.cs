namespace Finkit.ManicTime.Shared;

public static class UrlTool
{
    /// <summary>The address without its query and fragment ("https://www.example.com/a/b?q=1#x" → "https://www.example.com/a/b").</summary>
    public static string ShortenUrl(Uri uri) => uri.GetLeftPart(UriPartial.Path);

    /// <summary>The site's name: its host without "www." ("https://www.example.com/a" → "example.com").</summary>
    public static string ParseName(Uri uri) =>
        uri.Host.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? uri.Host[4..] : uri.Host;
}
