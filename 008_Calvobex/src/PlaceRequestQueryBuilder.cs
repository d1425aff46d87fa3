/*
 * Serializes the query, keyword and place type list of a place request; the bounds and
 * location/radius builders append it as their last segment.
 */
using System.Text;

internal class PlaceRequestQueryBuilder
{
    internal static string BuildBaseQuery(int version, PlaceRequestBase request)
    {
        // Validate accepts any one of the three being set, so the others may be null here.
        if (request == null)
            return string.Empty;

        var delimiter = TokenHelper.GetToken(version);

        var getRadarParams = new StringBuilder();
        getRadarParams.Append(TokenHelper.FormatString(request.Query));
        getRadarParams.Append(delimiter);
        getRadarParams.Append(TokenHelper.FormatString(request.Keyword));
        getRadarParams.Append(delimiter);
        getRadarParams.Append(TypeListFormatter.FormatTypes(version + 1, request.PlaceTypes));

        return getRadarParams.ToString();
    }
}
