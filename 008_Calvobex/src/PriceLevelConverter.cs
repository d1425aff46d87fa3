/*
 * Maps price levels to and from their integer form: a null level gives a null value to format, and
 * unparsable text gives null.
 */
using Calvobex.GoogleMap.Places;

internal class PriceLevelConverter
{
    internal static string ToQueryValue(PriceLevelOption? priceLevel)
    {
        int? value = priceLevel.HasValue ? (int?)(int)priceLevel.GetValueOrDefault() : null;

        return (TokenHelper.FormatNullableBool(value));
    }

    internal static PriceLevelOption? ParsePriceLevel(string text)
    {
        int? value = TokenHelper.ParseNullableInt(text);
        if (!value.HasValue)
        {
            return (null);
        }

        // Any integer is cast, whether or not it names a defined member.
        return ((PriceLevelOption?)value.Value);
    }
}
