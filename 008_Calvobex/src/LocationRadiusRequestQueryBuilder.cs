/*
 * Serializes a LocationRadiusPlaceRequest as location, radius and the shared base fields, in that
 * fixed order, joined by the delimiter for this version level.
 */
using System.Text;

internal class LocationRadiusRequestQueryBuilder
{
    internal static string BuildLocationRadiusQuery(int version, LocationRadiusPlaceRequest request)
    {
        // A null request yields an empty string; Validate is not called, so a null Location
        // reaches the formatter.
        if (request == null)
            return string.Empty;

        var delimiter = TokenHelper.GetToken(version);

        var getRadarParams = new StringBuilder();
        getRadarParams.Append(LatLngText.FormatLatLng(version + 1, request.Location));
        getRadarParams.Append(delimiter);
        getRadarParams.Append(TokenHelper.FormatNullableBool(new int?(request.Radius)));
        getRadarParams.Append(delimiter);
        getRadarParams.Append(PlaceRequestQueryBuilder.BuildBaseQuery(version + 1, request));

        return getRadarParams.ToString();
    }
}
