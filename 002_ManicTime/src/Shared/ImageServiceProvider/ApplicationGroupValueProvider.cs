namespace Oblatix.ManicTime.Shared.ImageServiceProvider;

public partial class ApplicationGroupValueProvider
{
}
