using System;
using System.Collections.Generic;
using Calvobex.GoogleMap.Directions.Results;

/// <summary>
/// This class parses route information of a directions API response.
/// </summary>
internal class RouteParser
{
    #region define enum for member
    /// <summary>
    /// Member order is the field order in the input string, and each member's value doubles as the
    /// array index, so this order must match the encoder's.
    /// </summary>
    private enum ItemOption
    {
        Bounds,
        Copyrights,
        Fare,
        LegCollection,
        OverviewPathCollection,
        OverviewPolyline,
        WarningCollection,
        WaypointOrderCollection
    }
    #endregion

    #region define class static member
    /// <summary>
    /// Eight, one per ItemOption member.
    /// </summary>
    private static readonly int ItemCount = Enum.GetValues(typeof(ItemOption)).Length;
    #endregion

    #region define internal method
    /// <summary>
    /// Get a DirectionsRoute instance from a input string.
    /// </summary>
    /// <param name="level">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>DirectionsRoute instance</returns>
    internal static DirectionsRoute ParseRoute(int level, string input)
    {
        // An empty string gives null, but a null input throws NullReferenceException at this
        // Equals call.
        if (!input.Equals(String.Empty))
        {
            string[] properties = TokenHelper.SplitByToken(level, input);
            // A count other than eight returns null for this route only, and ParseRoutes then
            // leaves it out of its list. As a level trace, if ParseResult runs at 0, ParseRoutes
            // runs at 1, this method at 2, ParseLegs at 3 and each leg at 4.
            if (!(properties.Length == ItemCount))
                return null;

            // get DirectionsRoute instance for responseDirectionsResult object
            return new DirectionsRoute()
            {
                Bounds = LatLngBoundsText.ParseBounds(level + 1, properties[(int) ItemOption.Bounds]),
                Copyrights = TokenHelper.NullIfSentinel(properties[(int) ItemOption.Copyrights]),
                Fare = TransitFareParser.ParseTransitFare(level + 1, properties[(int) ItemOption.Fare]),
                LegCollection = LegParser.ParseLegs(level + 1, properties[(int) ItemOption.LegCollection]),
                OverviewPathCollection = LatLngText.ParseLatLngs(level + 1, properties[(int)ItemOption.OverviewPathCollection]),
                OverviewPolyline = TokenHelper.NullIfSentinel(properties[(int) ItemOption.OverviewPolyline]),
                WarningCollection = TokenHelper.ParseStringList(level + 1, properties[(int) ItemOption.WarningCollection]),
                WaypointOrderCollection = TokenHelper.ParseIntList(level + 1, properties[(int)ItemOption.WaypointOrderCollection])
            };
        }

        return null;
    }

    /// <summary>
    /// Get a List instance of DirectionsRoute from a input string.
    /// </summary>
    /// <param name="level">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>List of DirectionsRoute instance</returns>
    internal static List<DirectionsRoute> ParseRoutes(int level, string input)
    {
        // Empty input gives null, while a null input throws here.
        if (!input.Equals(String.Empty))
        {
            string[] collection = TokenHelper.SplitByToken(level, input);
            if (!(collection.Length > 0))
                return null;

            List<DirectionsRoute> returnedDirectionsRouteCollection = new List<DirectionsRoute>();

            foreach (string item in collection)
            {
                // Items are split one level below the list that holds them, so their own
                // separators are kept apart from the list's separators.
                DirectionsRoute directionsRoute = ParseRoute(level + 1, item);
                if (directionsRoute != null)
                {
                    returnedDirectionsRouteCollection.Add(directionsRoute);
                }
            }

            // Null, not an empty list, signals that no piece produced a route, so three pieces
            // that all fail look the same as no routes at all.
            if (returnedDirectionsRouteCollection.Count > 0)
            {
                return returnedDirectionsRouteCollection;
            }
        }

        return null;
    }
    #endregion
}
