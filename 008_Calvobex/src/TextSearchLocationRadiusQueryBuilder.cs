/*
 * Serializes a TextSearchLocationRadiusRequest as location, radius, then query and type, in that
 * fixed order.
 */
using System.Text;
using Calvobex.GoogleMap.Places.Search.TextSearch;

internal class TextSearchLocationRadiusQueryBuilder
{
    internal static string BuildLocationRadiusQuery(int version, TextSearchLocationRadiusRequest request)
    {
        if (request == null)
            return string.Empty;

        var delimiter = TokenHelper.GetToken(version);

        // Radius is already clamped to 0..50000 by its setter, and is 10000 unless set, so this
        // needs no range check.
        var getRadarParams = new StringBuilder();
        getRadarParams.Append(LatLngText.FormatLatLng(version + 1, request.Location));
        getRadarParams.Append(delimiter);
        getRadarParams.Append(TokenHelper.FormatNullableBool(new int?(request.Radius)));
        getRadarParams.Append(delimiter);
        getRadarParams.Append(TextSearchQueryBuilder.BuildTextQuery(version + 1, request));

        return getRadarParams.ToString();
    }
}
