namespace Oblatix.ManicTime.Shared.ImageServiceProvider;

public partial interface IImageServiceProvider
{
}
