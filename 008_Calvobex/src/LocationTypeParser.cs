/*
 * Parses text to a nullable GeocoderLocationOption; no number gives null, and any integer is cast
 * unchecked.
 */
using Calvobex.GoogleMap.Geocoding;

internal static class LocationTypeParser
{
    internal static GeocoderLocationOption? ParseLocationType(string value)
    {
        var rawValue = TokenHelper.ParseNullableInt(value);
        if (!rawValue.HasValue) return default;

        return (GeocoderLocationOption)rawValue.Value;
    }
}
