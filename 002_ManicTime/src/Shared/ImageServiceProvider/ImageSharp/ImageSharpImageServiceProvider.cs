namespace Oblatix.ManicTime.Shared.ImageServiceProvider.ImageSharp;

public class ImageSharpImageServiceProvider : IImageServiceProvider
{
    /// <summary>Replaces ImageSharp's pooling allocator with one that keeps no pools.</summary>
    public static void DisableMemoryAllocator() =>
        SixLabors.ImageSharp.Configuration.Default.MemoryAllocator = new SixLabors.ImageSharp.Memory.SimpleGcMemoryAllocator();

    public int GetAverageColor(byte[] image) => throw new NotImplementedException("issue 4");
}
