using ManicTime.Client.Tracker.EventTracking.Events;

namespace Oblatix.ManicTime.Shared.ImageServiceProvider;

/// <summary>Colour and icons of an application's group.</summary>
public abstract class ApplicationGroupValueProvider
{
    public abstract int Color(ApplicationChanged applicationChanged);

    public abstract byte[] Icon16(ApplicationChanged applicationChanged);

    public abstract byte[] Icon32(ApplicationChanged applicationChanged);

    protected string FullPath(ApplicationChanged applicationChanged) => throw new NotImplementedException("issue 4");
}
