/// <summary>
/// Keeps one process-wide unsigned count in a synchronized box. The count is seeded from table
/// entry 0 and stepped by entry 1, and Decrement only subtracts while the count exceeds entry 0.
/// </summary>
internal static class Counter
{
    private static readonly SynchronizedBox<uint> _cacheCount;
    private static readonly object _countLock = new object();

    static Counter()
    {
        _cacheCount = new SynchronizedBox<uint>((uint)ResourceTable.GetInt(0));
    }

    internal static uint Count => _cacheCount.Value;

    internal static void Increment()
    {
        lock (_countLock)
        {
            _cacheCount.Value += (uint)ResourceTable.GetInt(1);
        }
    }

    internal static void Decrement()
    {
        lock (_countLock)
        {
            if (_cacheCount.Value > (uint)ResourceTable.GetInt(0))
            {
                _cacheCount.Value -= (uint)ResourceTable.GetInt(1);
            }
        }
    }
}
