/// <summary>
/// Keeps one process-wide unsigned count in a synchronized box that starts at zero. Increment wraps
/// on overflow, and Decrement leaves zero unchanged.
/// </summary>
internal static class ReferenceCounter
{
    private static readonly SynchronizedBox<uint> _barCount;

    static ReferenceCounter()
    {
        _barCount = new SynchronizedBox<uint>(0);
    }

    internal static uint Count
    {
        get { return _barCount.Value; }
    }

    internal static void Increment()
    {
        lock (_barCount) { unchecked { _barCount.Value += 1; } }
    }

    internal static void Decrement()
    {
        lock (_barCount)
        {
            if (_barCount.Value > 0)
                unchecked { _barCount.Value -= 1; }
        }
    }
}
