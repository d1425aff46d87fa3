/*
 * Treats a cache status as set only when it is Active or Pinned.
 */
using System;

internal static class ShapeKindExtensions
{
    internal static Boolean IsSet(this CacheStatus status)
    {
        return (status == CacheStatus.Active || status == CacheStatus.Pinned);
    }
}
