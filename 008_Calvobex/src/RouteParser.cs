using System;
using System.Collections.Generic;
using Calvobex.GoogleMap.Directions.Results;

/// <summary>
/// This class parses route information of a directions API response.
/// </summary>
internal class RouteParser
{
    #region define enum for member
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
    private static readonly int ItemCount = Enum.GetValues(typeof(ItemOption)).Length;
    #endregion

    #region define internal method
    /// <summary>
    /// Get a DirectionsRoute instance from a input string.
    /// </summary>
    /// <param name="num">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>DirectionsRoute instance</returns>
    internal static DirectionsRoute ParseRoute(int num, string input)
    {
        if (!input.Equals(String.Empty))
        {
            string[] properties = TokenHelper.SplitByToken(num, input);
            if (!(properties.Length == ItemCount))
                return null;

            // get DirectionsRoute instance for responseDirectionsResult object
            return new DirectionsRoute()
            {
                Bounds = LatLngBoundsText.ParseBounds(num + 1, properties[(int) ItemOption.Bounds]),
                Copyrights = TokenHelper.NullIfSentinel(properties[(int) ItemOption.Copyrights]),
                Fare = TransitFareParser.ParseTransitFare(num + 1, properties[(int) ItemOption.Fare]),
                LegCollection = LegParser.ParseLegs(num + 1, properties[(int) ItemOption.LegCollection]),
                OverviewPathCollection = LatLngText.ParseLatLngs(num + 1, properties[(int)ItemOption.OverviewPathCollection]),
                OverviewPolyline = TokenHelper.NullIfSentinel(properties[(int) ItemOption.OverviewPolyline]),
                WarningCollection = TokenHelper.ParseStringList(num + 1, properties[(int) ItemOption.WarningCollection]),
                WaypointOrderCollection = TokenHelper.ParseIntList(num + 1, properties[(int)ItemOption.WaypointOrderCollection])
            };
        }

        return null;
    }

    /// <summary>
    /// Get a List instance of DirectionsRoute from a input string.
    /// </summary>
    /// <param name="num">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>List of DirectionsRoute instance</returns>
    internal static List<DirectionsRoute> ParseRoutes(int num, string input)
    {
        if (!input.Equals(String.Empty))
        {
            string[] collection = TokenHelper.SplitByToken(num, input);
            if (!(collection.Length > 0))
                return null;

            List<DirectionsRoute> returnedDirectionsRouteCollection = new List<DirectionsRoute>();

            foreach (string item in collection)
            {
                DirectionsRoute directionsRoute = ParseRoute(num + 1, item);
                if (directionsRoute != null)
                {
                    returnedDirectionsRouteCollection.Add(directionsRoute);
                }
            }

            if (returnedDirectionsRouteCollection.Count > 0)
            {
                return returnedDirectionsRouteCollection;
            }
        }

        return null;
    }
    #endregion
}
