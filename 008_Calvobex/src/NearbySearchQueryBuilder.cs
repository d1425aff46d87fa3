/*
 * Flattens the seven fields shared by nearby search requests into one string, in the order
 * keyword, max price, min price, name, open-now, rank-by, type, separated by the version's
 * delimiter.
 */
using Calvobex.GoogleMap.Places.Search.NearbySearch;
using System.Text;

internal class NearbySearchQueryBuilder
{
    internal static string BuildNearbyQuery(int version, NearbySearchRequest request)
    {
        if (request == null)
            return string.Empty;
        var delimiter = TokenHelper.GetToken(version);
        // A delimiter follows every field but the last whatever its value, so unset fields keep
        // their slot and later ones do not shift.
        var getRadarParams = new StringBuilder();
        getRadarParams.Append(TokenHelper.FormatString(request.Keyword));
        getRadarParams.Append(delimiter);
        getRadarParams.Append(PriceLevelConverter.ToQueryValue(request.MaxPriceLevel));
        getRadarParams.Append(delimiter);
        getRadarParams.Append(PriceLevelConverter.ToQueryValue(request.MinPriceLevel));
        getRadarParams.Append(delimiter);
        getRadarParams.Append(TokenHelper.FormatString(request.Name));
        getRadarParams.Append(delimiter);
        getRadarParams.Append(TokenHelper.FormatNullableBool(request.OpenNow));
        getRadarParams.Append(delimiter);
        getRadarParams.Append(RankByConverter.ToQueryValue(request.RankBy));
        getRadarParams.Append(delimiter);
        // An unset Type passes null on instead of looking up a name.
        getRadarParams.Append(TokenHelper.FormatString(request.Type.HasValue ? PlaceTypeNames.GetPlaceTypeName(request.Type.Value) : null));

        return getRadarParams.ToString();
    }
}
