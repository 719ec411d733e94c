namespace Oblatix.ManicTime.Shared.ImageServiceProvider;

public interface IImageServiceProvider
{
    int GetAverageColor(byte[] image);
}
