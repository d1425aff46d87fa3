using System;

/// <summary>
/// The licence entry a map is built with (DefaultConfig / AppDefaults): level, version, key parts and expiry.
/// </summary>
internal class CacheEntry
{
    internal byte Level { get; set; }

    internal short Version { get; set; }

    internal string Prefix { get; set; }

    internal string Suffix { get; set; }

    internal DateTime Expiry { get; set; }

    internal bool IsValid()
    {
        return !string.IsNullOrEmpty(Prefix) && !string.IsNullOrEmpty(Suffix);
    }
}

internal static class CacheEntryExtensions
{
    internal static string ToKey(CacheEntry entry)
    {
        return entry == null ? string.Empty : entry.Prefix + entry.Suffix;
    }
}

/// <summary>
/// Registration data sent from the registration dialogs.
/// </summary>
internal class CacheEntry2
{
    internal DateTime Timestamp { get; set; }
}

/// <summary>
/// Status of the licence of a map (the values come from the constant table).
/// </summary>
internal enum CacheStatus : byte
{
    Loading,
    OnlineReady,
    CachedReady,
    OfflineReady,
    OnlineTimedOut,
    CachedExpired,
    OnlineFailed,
    CachedFailed,
    OnlineDenied,
    CachedDenied,
    OfflineUnavailable,
    Active,
    Pinned
}

/// <summary>
/// Kind of a licence key record (CacheKey).
/// </summary>
internal enum EntryKind : byte
{
    // PageKey takes the kind before these from the constant table (EntryLoader.Fetch: PageKey, DefaultRecord, ValueRecord).
    oPlain = 2,
    oHyperlynx = 3
}

/// <summary>
/// Answer of the registration service, shown by the registration panels.
/// </summary>
internal enum LabelKind
{
    ConnectionFailed,
    Pending,
    Success,
    InvalidCode,
    ServerUnavailable,
    ServerRejected
}

internal delegate void ResultCallback(LabelKind result);

internal delegate void SignalHandler();
