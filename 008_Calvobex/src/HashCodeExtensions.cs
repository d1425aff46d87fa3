using System.Collections.Generic;
using System.Linq;

internal static class HashCodeExtensions
{
    /// <summary>
    /// Hashes a sequence by its items in order, so that two sequences holding equal items give the
    /// same hash code, as the Equals methods that compare lists item by item require.
    /// </summary>
    internal static int ContentHashCode<T>(this IEnumerable<T> items)
    {
        return items.Aggregate(17, (hash, item) => unchecked(hash * 31 + item.GetHashCode()));
    }
}
