namespace Oblatix.ManicTime.Shared.Helpers;

/// <summary>
/// Least-recently-used cache, optionally bounded by item count and total size, with optional item life.
/// </summary>
public class LruCache<TKey, TValue>
{
    private readonly object _sync = new();
    private readonly Dictionary<TKey, LinkedListNode<Entry>> _map = new();
    private readonly LinkedList<Entry> _list = new();
    private readonly int? _maxSize;
    private readonly TimeSpan? _defaultItemLife;
    private readonly long? _maxTotalSize;
    private readonly Func<TValue, long> _itemSizeFunc;
    private readonly Func<TValue, TimeSpan?> _itemLife;
    private readonly bool _disposeOnEviction;
    private long _totalSize;

    public LruCache(int capacity) : this(capacity, null, null, null, null, false)
    {
    }

    public LruCache(int? maxSize, TimeSpan? defaultItemLife, long? maxTotalSize, Func<TValue, long> itemSizeFunc,
        Func<TValue, TimeSpan?> itemLife, bool disposeOnEviction)
    {
        _maxSize = maxSize;
        _defaultItemLife = defaultItemLife;
        _maxTotalSize = maxTotalSize;
        _itemSizeFunc = itemSizeFunc;
        _itemLife = itemLife;
        _disposeOnEviction = disposeOnEviction;
    }

    public TValue this[TKey key]
    {
        // Missing and expired keys both throw KeyNotFoundException.
        get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException();
        set => Set(key, value);
    }

    public TValue GetValueOrDefault(TKey key) => TryGetValue(key, out var value) ? value : default;

    public bool TryGetValue(TKey key, out TValue value)
    {
        lock (_sync)
        {
            if (_map.TryGetValue(key, out var node))
            {
                // Expiry is checked only on read, so an expired item still counts toward the
                // limits until it is read or evicted.
                if (node.Value.ExpiresAt is { } expiresAt && expiresAt <= DateTime.UtcNow)
                {
                    Remove(node);
                }
                else
                {
                    // Moving the node to the front marks it most recently used; eviction takes
                    // from the back.
                    _list.Remove(node);
                    _list.AddFirst(node);
                    value = node.Value.Value;
                    return true;
                }
            }
        }

        value = default;
        return false;
    }

    private void Set(TKey key, TValue value)
    {
        // A per-item life wins over the default. When both are null, the item never expires.
        var life = _itemLife?.Invoke(value) ?? _defaultItemLife;
        // Without a size function every item has size 0, so only the count bound applies.
        var entry = new Entry(key, value, life.HasValue ? DateTime.UtcNow + life.Value : null, _itemSizeFunc?.Invoke(value) ?? 0);
        lock (_sync)
        {
            if (_map.TryGetValue(key, out var existing))
                Remove(existing, !ReferenceEquals(existing.Value.Value, value));
            _map[key] = _list.AddFirst(entry);
            _totalSize += entry.Size;
            // The newest item is never evicted, even when it alone exceeds a limit. A null limit
            // compares false and so sets no bound.
            while (_list.Last != _list.First &&
                   (_map.Count > _maxSize || _totalSize > _maxTotalSize))
                Remove(_list.Last!);
        }
    }

    private void Remove(LinkedListNode<Entry> node, bool dispose = true)
    {
        _list.Remove(node);
        _map.Remove(node.Value.Key);
        _totalSize -= node.Value.Size;
        if (dispose && _disposeOnEviction && node.Value.Value is IDisposable disposable)
            disposable.Dispose();
    }

    private sealed record Entry(TKey Key, TValue Value, DateTime? ExpiresAt, long Size);
}
