/*
 * Serializes a BoundsPlaceRequest into one delimited string: the bounds segment first, then the
 * shared query, keyword and type fields, each nested part formatted one version level deeper.
 */
using System.Text;

internal class BoundsRequestQueryBuilder
{
    internal static string BuildBoundsQuery(int version, BoundsPlaceRequest request)
    {
        if (request == null)
            return string.Empty;

        var delimiter = TokenHelper.GetToken(version);

        var getRadarParams = new StringBuilder();
        getRadarParams.Append(LatLngBoundsText.FormatBounds(version + 1, request.Bounds));
        getRadarParams.Append(delimiter);
        getRadarParams.Append(PlaceRequestQueryBuilder.BuildBaseQuery(version + 1, request));

        return getRadarParams.ToString();
    }
}
