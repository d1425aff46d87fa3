/*
 * Reads a GeocoderGeometry from text whose four fields are split by the seed's token. Bounds,
 * location and viewport are parsed with seed + 1, while the location type is read from its raw
 * item.
 */
using Calvobex.GoogleMap.Geocoding;

internal static partial class GeometryParser
{
    private const string DefaultValue = TokenHelper.NotAvailable;

    private enum ItemOption
    {
        Bounds,
        Location,
        LocationType,
        Viewport,
    }

    private static readonly int ItemCount = System.Enum.GetValues(typeof(ItemOption)).Length;

    internal static GeocoderGeometry Parse(int seed, string value)
    {
        // The sentinel text stands for no geometry and gives null.
        if (value == DefaultValue) return default;

        var items = TokenHelper.SplitByToken(seed, value);
        // Anything other than four fields gives null.
        if (items is null || items.Length != ItemCount) return default;

        return new GeocoderGeometry
        {
            Bounds = LatLngBoundsText.ParseBounds(
                seed + 1,
                items[(int)ItemOption.Bounds]
            ),
            Location = LatLngText.ParseLatLng(
                seed + 1,
                items[(int)ItemOption.Location]
            ),
            LocationType = LocationTypeParser.ParseLocationType(items[(int)ItemOption.LocationType]),
            Viewport = LatLngBoundsText.ParseBounds(
                seed + 1,
                items[(int)ItemOption.Viewport]
            ),
        };
    }
}
