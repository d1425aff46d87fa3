/*
 * Turns token-separated text into GeocoderAddressComponent objects. ParseComponents splits a list
 * and hands each item to ParseComponent, which splits that item into a long name, a short name and
 * a types list, raising the seed by one for each nested split.
 */
using Calvobex.GoogleMap.Geocoding;
using System.Collections.Generic;

internal static partial class AddressComponentParser
{
    private const string DefaultValue = TokenHelper.NotAvailable;

    private enum ItemOption
    {
        LongName,
        ShortName,
        Types,
    }

    /// <summary>
    /// Holds the number of fields a component must split into, taken from ItemOption so the two
    /// stay in step; with three members, an item that splits into two or four parts returns
    /// default.
    /// </summary>
    private static readonly int ItemCount = System.Enum.GetValues(typeof(ItemOption)).Length;

    internal static GeocoderAddressComponent ParseComponent(int seed, string value)
    {
        if (value.Equals(DefaultValue)) return default;

        var items = TokenHelper.SplitByToken(seed, value);
        if (items is null || items.Length != ItemCount) return default;

        return new GeocoderAddressComponent
        {
            LongName = TokenHelper.NullIfSentinel(items[(int)ItemOption.LongName]),
            ShortName = TokenHelper.NullIfSentinel(items[(int)ItemOption.ShortName]),
            Types = TokenHelper.ParseStringList(
                seed + 1,
                items[(int)ItemOption.Types]
            ),
        };
    }

    internal static List<GeocoderAddressComponent> ParseComponents(int seed, string value)
    {
        if (value.Equals(DefaultValue)) return default;

        var items = TokenHelper.SplitByToken(seed, value);
        if (items is null || items.Length < 1) return default;

        var result = new List<GeocoderAddressComponent>();
        for (var i = 0; i < items.Length; i++)
        {
            var item = items[i];
            var geocoderAddressComponent = ParseComponent(seed + 1, item);
            // Items that fail to parse are skipped, so the result can be shorter than items, or
            // even empty.
            if (geocoderAddressComponent is null) continue;

            result.Add(geocoderAddressComponent);
        }

        return result;
    }
}
