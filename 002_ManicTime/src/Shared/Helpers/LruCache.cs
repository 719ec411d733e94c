namespace Oblatix.ManicTime.Shared.Helpers;

public partial class LruCache<TKey, TValue>
{
}
