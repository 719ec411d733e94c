using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Oblatix.ManicTime.Shared.ImageServiceProvider.ImageSharp;

public class ImageSharpImageServiceProvider : IImageServiceProvider
{
    /// <summary>Replaces ImageSharp's pooling allocator with one that keeps no pools.</summary>
    public static void DisableMemoryAllocator() =>
        SixLabors.ImageSharp.Configuration.Default.MemoryAllocator = new SixLabors.ImageSharp.Memory.SimpleGcMemoryAllocator();

    /// <summary>The image's mean colour (0xRRGGBB), each pixel weighted by its opacity; black when no pixel shows.</summary>
    public int GetAverageColor(byte[] image)
    {
        using var bitmap = Image.Load<Rgba32>(image);
        long r = 0, g = 0, b = 0, a = 0;
        for (var y = 0; y < bitmap.Height; y++)
        for (var x = 0; x < bitmap.Width; x++)
        {
            var p = bitmap[x, y];
            r += p.R * p.A;
            g += p.G * p.A;
            b += p.B * p.A;
            a += p.A;
        }
        return a == 0 ? 0 : (int)(r / a) << 16 | (int)(g / a) << 8 | (int)(b / a);
    }
}
