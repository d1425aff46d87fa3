using System.Collections.Generic;
using System.Text;
using Calvobex.GoogleMap.Elevation;

/// <summary>
/// Reads the elevation results the map page returns: results split by the level's token, each
/// result being location, elevation and resolution split by the next level's token.
/// </summary>
internal static class ElevationResultParser
{
    private enum ItemOption
    {
        Location,
        Elevation,
        Resolution
    }

    internal static List<ElevationResult> ParseResults(int level, string value)
    {
        if (string.IsNullOrEmpty(value) || value.Equals(TokenHelper.NotAvailable))
            return null;
        var results = new List<ElevationResult>();
        foreach (string item in TokenHelper.SplitByToken(level, value))
        {
            string[] parts = TokenHelper.SplitByToken(level + 1, item);
            if (parts.Length != 3)
                continue;
            results.Add(new ElevationResult
            {
                Location = LatLngText.ParseLatLng(level + 2, parts[(int)ItemOption.Location]),
                Elevation = TokenHelper.ParseNullableDouble(parts[(int)ItemOption.Elevation]),
                Resolution = TokenHelper.ParseNullableDouble(parts[(int)ItemOption.Resolution])
            });
        }
        return results;
    }
}

/// <summary>
/// Writes a location elevation request for the map page.
/// </summary>
internal static class LocationKeyBuilder
{
    internal static string BuildLocationKey(int level, LocationElevationRequest request)
    {
        return LatLngText.FormatLatLngs(level, request.Locations);
    }
}

/// <summary>
/// Writes a path elevation request for the map page: the path's points, then the number of samples.
/// </summary>
internal static class PathKeyBuilder
{
    internal static string BuildPathKey(int level, PathElevationRequest request)
    {
        var builder = new StringBuilder();
        builder.Append(LatLngText.FormatLatLngs(level + 1, request.Path?.LatLngs));
        builder.Append(TokenHelper.GetToken(level));
        builder.Append(TokenHelper.FormatNullableBool(request.Samples));
        return builder.ToString();
    }
}
