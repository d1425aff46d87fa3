/*
 * Defines the optional fields shared by the address, location and PlaceId requests, and turns each
 * request kind into one string. A type-specific serializer writes its own field first, then the
 * token for its seed. It then hands the shared fields to RequestSerializer with seed + 1, which
 * joins bounds, component restrictions and region with one token. Each serializer returns null for
 * a null request.
 */
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.Geocoding.Requests;
using System.Linq;
using System.Text;

namespace Calvobex.GoogleMap.Geocoding.Requests
{
    public abstract class GeocoderRequest
    {
        public LatLngBounds Bounds { get; set; }
        public GeocoderComponentRestrictions ComponentRestrictions { get; set; }
        public string Region { get; set; }
    }
}

internal static class AddressRequestSerializer
{
    internal static string Serialize(int seed, GeocoderAddressRequest request)
    {
        if (request is null) return default;

        var builder = new StringBuilder();
        builder.Append(TokenHelper.FormatString(request.Address));
        builder.Append(TokenHelper.GetToken(seed));
        // With seed 5 the output is the address text and GetToken(5). Next come bounds formatted
        // with seed 7, GetToken(6), restrictions formatted with seed 7, GetToken(6) again, and the
        // region text.
        builder.Append(RequestSerializer.Serialize(seed + 1, request));
        return builder.ToString();
    }
}

internal static class LocationRequestSerializer
{
    internal static string Serialize(int seed, GeocoderLocationRequest request)
    {
        if (request is null) return default;

        var builder = new StringBuilder();
        // Unlike in the address and PlaceId serializers, the location is formatted with seed + 1,
        // the same seed the shared fields receive.
        builder.Append(LatLngText.FormatLatLng(seed + 1, request.Location));
        builder.Append(TokenHelper.GetToken(seed));
        builder.Append(RequestSerializer.Serialize(seed + 1, request));
        return builder.ToString();
    }
}

internal static class PlaceIdRequestSerializer
{
    internal static string Serialize(int seed, GeocoderPlaceIdRequest request)
    {
        if (request is null) return default;

        var builder = new StringBuilder();
        builder.Append(TokenHelper.FormatString(request.PlaceId));
        builder.Append(TokenHelper.GetToken(seed));
        builder.Append(RequestSerializer.Serialize(seed + 1, request));
        return builder.ToString();
    }
}

internal static class RequestSerializer
{
    internal static string Serialize(int seed, GeocoderRequest request)
    {
        if (request is null) return default;

        // The token is fetched once and reused for both separators.
        var seedValue = TokenHelper.GetToken(seed);
        var builder = new StringBuilder();
        builder.Append(LatLngBoundsText.FormatBounds(seed + 1, request.Bounds));
        builder.Append(seedValue);
        builder.Append(ComponentRestrictionsCodec.Format(seed + 1, request.ComponentRestrictions));
        builder.Append(seedValue);
        builder.Append(TokenHelper.FormatString(request.Region));
        return builder.ToString();
    }
}
