/*
 * Builds DirectionsStep objects, including nested sub-steps, from level-encoded text. ParseStep
 * splits one step into nine fields and parses the distance, duration, locations, path and transit
 * details one level deeper. Its StepCollection field goes back through ParseSteps, so steps nest
 * recursively, with each layer two levels below its parent step. The recursion ends where a step's
 * StepCollection field is an empty string, which ParseSteps turns into null.
 */
using System;
using System.Collections.Generic;
using Calvobex.GoogleMap.Directions.Results;

/// <summary>
/// This class parses direction step information of a directions API response.
/// </summary>
internal class StepParser
{
    #region define enum for member
    /// <summary>
    /// The declaration order is the field order in the input, and each member's value is used
    /// directly as the array index.
    /// </summary>
    private enum ItemOption
    {
        Distance,
        Duration,
        EndLocation,
        Instructions,
        Path,
        StartLocation,
        StepCollection,
        Transit,
        TravelMode
    }
    #endregion

    #region define class static member
    /// <summary>
    /// Nine, one per ItemOption member; a step must split into exactly this many pieces.
    /// </summary>
    private static readonly int ItemCount = Enum.GetValues(typeof(ItemOption)).Length;
    #endregion

    #region define internal method
    /// <summary>
    /// Get a DirectionsStep instance from a input string.
    /// </summary>
    /// <param name="level">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>DirectionsStep instance</returns>
    internal static DirectionsStep ParseStep(int level, string input)
    {
        // An empty string yields null, and a null input throws NullReferenceException here.
        if (!input.Equals(String.Empty))
        {
            string[] members = TokenHelper.SplitByToken(level, input);
            // With any other count, the step is rejected as a whole, and its nested sub-steps are
            // never parsed.
            if (!(members.Length == ItemCount))
                return null;

            // get DirectionsStep instance for responseDirectionsResult object
            return new DirectionsStep()
            {
                Distance = DistanceParser.ParseDistance(level + 1, members[(int) ItemOption.Distance]),
                Duration = DurationParser.ParseDuration(level + 1, members[(int) ItemOption.Duration]),
                EndLocation = LatLngText.ParseLatLng(level + 1, members[(int) ItemOption.EndLocation]),
                Instructions = TokenHelper.NullIfSentinel(members[(int) ItemOption.Instructions]),
                Path = LatLngText.ParseLatLngs(level + 1, members[(int) ItemOption.Path]),
                StartLocation = LatLngText.ParseLatLng(level + 1, members[(int) ItemOption.StartLocation]),
                StepCollection = ParseSteps(level + 1, members[(int) ItemOption.StepCollection]),
                Transit = TransitDetailsParser.ParseTransitDetails(level + 1, members[(int) ItemOption.Transit]),
                TravelMode = ParseTravelModeHelper.ParseTravelMode(members[(int)ItemOption.TravelMode])
            };
        }

        return null;
    }

    /// <summary>
    /// Get a List instance of DirectionsStep from a input string.
    /// </summary>
    /// <param name="level">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>List of DirectionsStep instance</returns>
    internal static List<DirectionsStep> ParseSteps(int level, string input)
    {
        // This empty check is what stops the recursion between ParseStep and ParseSteps on a step
        // that has no sub-steps.
        if (!input.Equals(String.Empty))
        {
            string[] stepCollection = TokenHelper.SplitByToken(level, input);
            if (!(stepCollection.Length > 0))
                return null;

            List<DirectionsStep> returnedDirectionsStepCollection = new List<DirectionsStep>();

            for (int i = 0; i < stepCollection.Length; i++)
            {
                string stepString = stepCollection[i];

                // For example, with the outer ParseSteps at level 5, each step here is split at
                // level 6, its sub-step list at 7 and each sub-step at 8.
                DirectionsStep directionsStep = ParseStep(level + 1, stepString);
                if (directionsStep != null)
                {
                    returnedDirectionsStepCollection.Add(directionsStep);
                }
            }

            // Steps that returned null are skipped, so the list can be shorter than the split. If
            // none survive, the result is null rather than an empty list.
            if (returnedDirectionsStepCollection.Count > 0)
            {
                return returnedDirectionsStepCollection;
            }
        }

        return null;
    }
    #endregion
}
