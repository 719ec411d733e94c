namespace Oblatix.ManicTime.Shared.Helpers;

public static class HelperExtensions
{
    public static void Each<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
            action(item);
    }

    public static async Task EachAsync<T>(this IAsyncEnumerable<T> source, Action<T> action, CancellationToken cancellationToken)
    {
        // The action runs synchronously for each item, and cancellation reaches the enumerator.
        await foreach (var item in source.WithCancellation(cancellationToken).ConfigureAwait(false))
            action(item);
    }

    public static bool EqualsIgnoringCase(this string value, string other) =>
        string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

    public static byte[] ToArray(this Stream stream)
    {
        // A MemoryStream gives its whole content regardless of Position. Other streams are copied
        // from their current position.
        if (stream is MemoryStream memoryStream)
            return memoryStream.ToArray();
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        return copy.ToArray();
    }
}
