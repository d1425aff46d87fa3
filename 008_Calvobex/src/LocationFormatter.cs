/*
 * Formats a request location by its runtime type, using the address or lat/lng formatter; any
 * other type, null included, gives an empty string.
 */
using Calvobex.GoogleMap.Directions.Request;

internal class LocationFormatter
{
    internal static string FormatLocation(int level, ILocation location)
    {
        switch (location)
        {
            case AddressLocation addressLocation:
                return AddressLocationFormatter.FormatAddressLocation(addressLocation);

            case LatLngLocation latLngLocation:
                return LatLngLocationFormatter.FormatLatLngLocation(level, latLngLocation);

            default:
                return string.Empty;
        }
    }
}
