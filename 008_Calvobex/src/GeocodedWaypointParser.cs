using System;
using System.Collections.Generic;
using Calvobex.GoogleMap.Directions.Results;

/// <summary>
/// This class parses geocoded waypoint information of a directions API response.
/// </summary>
internal class GeocodedWaypointParser
{
    #region define enum for member
    private enum ItemOption
    {
        PartialMatch,
        PlaceId,
        TypeCollection
    }
    #endregion

    #region define class static member
    private static readonly int ItemCount = System.Enum.GetValues(typeof(ItemOption)).Length;
    #endregion

    #region define internal method
    /// <summary>
    /// Get a DirectionsGeocodedWaypoint instance from a input string.
    /// </summary>
    /// <param name="level">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>DirectionsGeocodedWaypoint instance</returns>
    internal static DirectionsGeocodedWaypoint ParseGeocodedWaypoint(int level, string input)
    {
        if (!input.Equals(String.Empty))
        {
            string[] members = TokenHelper.SplitByToken(level, input);
            if (!(members.Length == ItemCount))
                return null;

            // get DirectionsGeocodedWaypoint instance for responseDirectionsResult object
            return new DirectionsGeocodedWaypoint()
            {
                PartialMatch = TokenHelper.ParseNullableBool(members[(int) ItemOption.PartialMatch]),
                PlaceId = TokenHelper.NullIfSentinel(members[(int) ItemOption.PlaceId]),
                TypeCollection = TokenHelper.ParseStringList(level + 1, members[(int) ItemOption.TypeCollection]),
            };
        }

        return null;
    }

    /// <summary>
    /// Get a List instance of DirectionsGeocodedWaypoint from a input string.
    /// </summary>
    /// <param name="level">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>List of DirectionsGeocodedWaypoint instance</returns>
    internal static List<DirectionsGeocodedWaypoint> ParseGeocodedWaypoints(int level, string input)
    {
        if (!input.Equals(String.Empty))
        {
            string[] collection = TokenHelper.SplitByToken(level, input);
            if (!(collection.Length > 0))
                return null;

            List<DirectionsGeocodedWaypoint> geocodedWaypointCollection = new List<DirectionsGeocodedWaypoint>();

            for (int i = 0; i < collection.Length; i++)
            {
                string item = collection[i];

                DirectionsGeocodedWaypoint geocodedWaypoint = ParseGeocodedWaypoint(level + 1, item);
                if (geocodedWaypoint != null)
                {
                    geocodedWaypointCollection.Add(geocodedWaypoint);
                }
            }

            if (geocodedWaypointCollection.Count > 0)
            {
                return geocodedWaypointCollection;
            }
        }

        return null;
    }
    #endregion
}
