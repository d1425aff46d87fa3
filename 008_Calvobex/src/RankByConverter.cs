/*
 * Formats an optional RankByOption as its integer value and passes null on when no value is set.
 */
using Calvobex.GoogleMap.Places;

internal class RankByConverter
{
    internal static string ToQueryValue(RankByOption? rankBy)
    {
        int? value = rankBy.HasValue ? (int?)(int)rankBy.GetValueOrDefault() : null;

        return (TokenHelper.FormatNullableBool(value));
    }
}
