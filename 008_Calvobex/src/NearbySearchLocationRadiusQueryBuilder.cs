/*
 * Serializes a NearbySearchLocationRadiusRequest as location, radius and the common nearby fields
 * in fixed order, so positions rather than names identify each value.
 */
using Calvobex.GoogleMap.Places.Search.NearbySearch;
using System.Text;

internal class NearbySearchLocationRadiusQueryBuilder
{
    internal static string BuildNearbyLocationRadiusQuery(int version, NearbySearchLocationRadiusRequest request)
    {
        if (request == null)
            return string.Empty;

        var delimiter = TokenHelper.GetToken(version);

        // Radius here is already within 0 to 50000, and is 10000 unless set, because of the
        // request's setter and constructor.
        var getRadarParams = new StringBuilder();
        getRadarParams.Append(LatLngText.FormatLatLng(version + 1, request.Location));
        getRadarParams.Append(delimiter);
        getRadarParams.Append(TokenHelper.FormatNullableBool(new int?(request.Radius)));
        getRadarParams.Append(delimiter);
        getRadarParams.Append(NearbySearchQueryBuilder.BuildNearbyQuery(version + 1, request));

        return getRadarParams.ToString();
    }
}
