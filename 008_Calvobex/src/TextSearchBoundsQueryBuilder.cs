/*
 * Serializes a TextSearchBoundsRequest as the bounds segment, the delimiter for this version, then
 * the query and type fields built at version + 1.
 */
using Calvobex.GoogleMap.Places.Search.TextSearch;
using System.Text;

internal class TextSearchBoundsQueryBuilder
{
    internal static string BuildBoundsQuery(int version, TextSearchBoundsRequest request)
    {
        // A null request gives an empty string rather than an exception.
        if(request == null)
            return string.Empty;

        var delimiter = TokenHelper.GetToken(version);
        var getRadarParams = new StringBuilder();
        getRadarParams.Append(LatLngBoundsText.FormatBounds(version + 1, request.Bounds));
        getRadarParams.Append(delimiter);
        getRadarParams.Append(TextSearchQueryBuilder.BuildTextQuery(version + 1, request));
        return getRadarParams.ToString();
    }
}
