/*
 * Reads geocoder results from token-separated text. ParseResults splits the list by the seed's
 * token and hands each item to ParseResult one level deeper. ParseResult splits a result into
 * seven fields and passes the nested fields to AddressComponentParser, GeometryParser and
 * TokenHelper one level deeper again. Each nesting level uses its own token, so the seed rises by
 * one at every level.
 */
using Calvobex.GoogleMap.Geocoding;
using Calvobex.GoogleMap.Geocoding.Results;
using System.Collections.Generic;

internal partial class GeocoderResultParser
{
    /// <summary>
    /// The member order gives each field's position in a split result, seven fields in all.
    /// </summary>
    private enum ItemOption
    {
        AddressComponentCollection,
        FormattedAddress,
        Geometry,
        PartialMatch,
        PlaceId,
        PostcodelocalityCollection,
        TypeCollection,
    }

    private const string DefaultValue = TokenHelper.NotAvailable;

    private static readonly int ItemCount = System.Enum.GetValues(typeof(ItemOption)).Length;

    internal static GeocoderResult ParseResult(int seed, string value)
    {
        // The sentinel text stands for no result and gives null.
        if (value == DefaultValue) return default;

        var items = TokenHelper.SplitByToken(seed, value);
        // A field count other than seven gives null, and ParseResults then skips that item.
        if (items is null || items.Length != ItemCount) return default;

        return new GeocoderResult
        {
            AddressComponentCollection = AddressComponentParser.ParseComponents(
                seed + 1,
                items[(int)ItemOption.AddressComponentCollection]
            ),
            FormattedAddress = TokenHelper.NullIfSentinel(items[(int)ItemOption.FormattedAddress]),
            Geometry = GeometryParser.Parse(
                seed + 1,
                items[(int)ItemOption.Geometry]
            ),
            PartialMatch = TokenHelper.ParseNullableBool(items[(int)ItemOption.PartialMatch]),
            PlaceId = TokenHelper.NullIfSentinel(items[(int)ItemOption.PlaceId]),
            PostcodeLocalityCollection = TokenHelper.ParseStringList(
                seed + 1,
                items[(int)ItemOption.PostcodelocalityCollection]
            ),
            TypeCollection = TokenHelper.ParseStringList(
                seed + 1,
                items[(int)ItemOption.TypeCollection]
            ),
        };
    }

    /// <summary>
    /// For example, with seed 2 the list is split by token 2, each result by token 3, and that
    /// result's nested fields by token 4.
    /// </summary>
    internal static List<GeocoderResult> ParseResults(int seed, string value)
    {
        if (value == DefaultValue) return default;

        var items = TokenHelper.SplitByToken(seed, value);
        // An empty split gives null, not an empty list.
        if (items is null || items.Length < 1) return default;

        var result = new List<GeocoderResult>();
        for (var i = 0; i < items.Length; i++)
        {
            var item = items[i];
            var geocoderResult = ParseResult(seed + 1, item);
            // Malformed items are dropped, so the list can be shorter than the item count, or even
            // empty.
            if (geocoderResult is null) continue;

            result.Add(geocoderResult);
        }

        return result;
    }
}
