using System;
using Calvobex.GoogleMap.Directions.Results;

/// <summary>
/// This class parses the result of a directions request.
/// </summary>
internal class DirectionsResultParser
{
    #region define enum for member
    private enum ItemOption
    {
        GeocodedWaypointsCollection,
        RouteCollection
    }
    #endregion

    #region define class static member
    private static readonly int ItemCount = System.Enum.GetValues(typeof(ItemOption)).Length;
    #endregion

    #region define internal method
    /// <summary>
    /// Get a DirectionsResult instance from a input string.
    /// </summary>
    /// <param name="level">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>DirectionsResult instance</returns>
    internal static DirectionsResult ParseResult(int level, string input)
    {
        if (!input.Equals(String.Empty))
        {
            string[] members = TokenHelper.SplitByToken(level, input);
            if (!(members.Length == ItemCount))
                return null;

            // get DirectionsResult for responseDirectionsResult object
            return new DirectionsResult()
            {
                GeocodedWaypointsCollection = GeocodedWaypointParser.ParseGeocodedWaypoints(level + 1, members[(int)ItemOption.GeocodedWaypointsCollection]),
                RouteCollection = RouteParser.ParseRoutes(level + 1, members[(int)ItemOption.RouteCollection])
            };
        }

        return null;
    }
    #endregion
}
