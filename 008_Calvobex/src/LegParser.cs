/*
 * Turns level-encoded text into DirectionsLeg objects. ParseLegs splits a leg list and hands each
 * piece to ParseLeg, which needs exactly eleven fields and passes each one to the parser for its
 * type one nesting level deeper. Both methods return null rather than throwing when the shape is
 * wrong, and ParseLegs drops the legs that fail.
 */
using System;
using System.Collections.Generic;
using Calvobex.GoogleMap.Directions.Results;

/// <summary>
/// This class parses leg information of a directions API response.
/// </summary>
internal class LegParser
{
    #region define enum for member
    /// <summary>
    /// Declaration order is the field order in the input, because each member's integer value is
    /// the index into the split array. Reordering or inserting members changes which piece feeds
    /// which property.
    /// </summary>
    private enum ItemOption
    {
        ArrivalTime,
        DepartureTime,
        Distance,
        Duration,
        DurationInTraffic,
        EndAddress,
        EndLocation,
        StartAddress,
        StartLocation,
        StepCollection,
        ViaWayPointCollection
    }
    #endregion

    #region define class static member
    /// <summary>
    /// Eleven, one per ItemOption member; a leg string must split into exactly this many pieces.
    /// </summary>
    private static readonly int ItemCount = Enum.GetValues(typeof(ItemOption)).Length;
    #endregion

    #region define internal method
    /// <summary>
    /// Get a DirectionsLeg instance from a input string.
    /// </summary>
    /// <param name="level">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>DirectionsLeg instance</returns>
    internal static DirectionsLeg ParseLeg(int level, string input)
    {
        // An empty string yields null, but a null input throws NullReferenceException here instead
        // of returning null.
        if (!input.Equals(String.Empty))
        {
            string[] members = TokenHelper.SplitByToken(level, input);
            // Any other count rejects the whole leg instead of guessing which field is absent; for
            // example, ten pieces from a leg missing one field give null.
            if (!(members.Length == ItemCount))
                return null;

            // get DirectionsLeg instance for responseDirectionsResult object
            return new DirectionsLeg()
            {
                ArrivalTime = DateTimeParser.ParseDateTime(level + 1, members[(int) ItemOption.ArrivalTime]),
                DepartureTime = DateTimeParser.ParseDateTime(level + 1, members[(int) ItemOption.DepartureTime]),
                Distance = DistanceParser.ParseDistance(level + 1, members[(int) ItemOption.Distance]),
                Duration = DurationParser.ParseDuration(level + 1, members[(int) ItemOption.Duration]),
                DurationInTraffic = DurationParser.ParseDuration(level + 1, members[(int) ItemOption.DurationInTraffic]),
                EndAddress = TokenHelper.NullIfSentinel(members[(int) ItemOption.EndAddress]),
                EndLocation = LatLngText.ParseLatLng(level + 1, members[(int) ItemOption.EndLocation]),
                StartAddress = TokenHelper.NullIfSentinel(members[(int) ItemOption.StartAddress]),
                StartLocation = LatLngText.ParseLatLng(level + 1, members[(int) ItemOption.StartLocation]),
                StepCollection = StepParser.ParseSteps(level + 1, members[(int) ItemOption.StepCollection]),
                ViaWayPointCollection = LatLngText.ParseLatLngs(level + 1, members[(int) ItemOption.ViaWayPointCollection])
            };
        }

        return null;
    }

    /// <summary>
    /// Get a List instance of DirectionsLeg from a input string.
    /// </summary>
    /// <param name="level">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>List of DirectionsLeg instance</returns>
    internal static List<DirectionsLeg> ParseLegs(int level, string input)
    {
        if (!input.Equals(String.Empty))
        {
            string[] legCollection = TokenHelper.SplitByToken(level, input);
            if (!(legCollection.Length > 0))
                return null;

            List<DirectionsLeg> returnedDirectionsLegCollection = new List<DirectionsLeg>();

            foreach (string legItem in legCollection)
            {
                // Each item is parsed one level deeper than the list, so when ParseLegs runs at
                // level 3, every leg is split at level 4 and its fields are read at level 5.
                DirectionsLeg directionsLeg = ParseLeg(level + 1, legItem);
                if (directionsLeg != null)
                {
                    returnedDirectionsLegCollection.Add(directionsLeg);
                }
            }

            // Returns null rather than an empty list when every piece failed, so callers see the
            // same value for no legs and for all-bad legs.
            if (returnedDirectionsLegCollection.Count > 0)
            {
                return returnedDirectionsLegCollection;
            }
        }

        return null;
    }
    #endregion
}
