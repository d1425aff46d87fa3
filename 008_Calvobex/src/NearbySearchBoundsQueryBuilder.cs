/*
 * Serializes a NearbySearchBoundsRequest as its bounds segment followed by the nearby search
 * fields, with nested parts given version + 1 while this level's delimiter uses version.
 */
using Calvobex.GoogleMap.Places.Search.NearbySearch;
using System.Text;

internal class NearbySearchBoundsQueryBuilder
{
    internal static string BuildNearbyBoundsQuery(int version, NearbySearchBoundsRequest request)
    {
        if (request == null)
            return string.Empty;

        var delimiter = TokenHelper.GetToken(version);

        var getRadarParams = new StringBuilder();
        getRadarParams.Append(LatLngBoundsText.FormatBounds(version + 1, request.Bounds));
        getRadarParams.Append(delimiter);
        getRadarParams.Append(NearbySearchQueryBuilder.BuildNearbyQuery(version + 1, request));

        return getRadarParams.ToString();
    }
}
