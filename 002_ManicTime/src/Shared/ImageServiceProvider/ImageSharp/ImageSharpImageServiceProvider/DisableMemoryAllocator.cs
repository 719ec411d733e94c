namespace Oblatix.ManicTime.Shared.ImageServiceProvider.ImageSharp.ImageSharpImageServiceProvider;

public partial class DisableMemoryAllocator
{
}
