/*
 * Builds the query and place type pair shared by text search requests, separated by the delimiter
 * for the given version.
 */
using Calvobex.GoogleMap.Places.Search.TextSearch;
using System.Text;

internal class TextSearchQueryBuilder
{
    internal static string BuildTextQuery(int version, TextSearchRequest request)
    {
        if (request == null)
            return string.Empty;
        var delimiter = TokenHelper.GetToken(version);
        var getRadarParams = new StringBuilder();
        getRadarParams.Append(TokenHelper.FormatString(request.Query));
        getRadarParams.Append(delimiter);
        // Type is not nullable, so it is always named; an unset Type uses the enum's default
        // value.
        getRadarParams.Append(TokenHelper.FormatString(PlaceTypeNames.GetPlaceTypeName(request.Type)));

        return getRadarParams.ToString();
    }
}
