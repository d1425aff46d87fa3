/*
 * Parses one transit segment from level-encoded text into TransitDetails. The input must split
 * into exactly eight fields. The stops, times and line go to their own parsers one level deeper,
 * while the head sign, headway and number of stops are read as leaf values. Empty input or a wrong
 * field count gives null.
 */
using System;
using Calvobex.GoogleMap.Directions.Results;

/// <summary>
/// This class parses transit details.
/// </summary>
internal class TransitDetailsParser
{
    #region define enum for member
    /// <summary>
    /// Member order is the field order in the input, with both arrival fields placed before the
    /// departure fields. Each value is also the array index.
    /// </summary>
    private enum ItemOption
    {
        ArrivalStop,
        DepartureStop,
        ArrivalTime,
        DepartureTime,
        HeadSign,
        HeadWay,
        Line,
        NumberOfStops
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
    /// Get a TransitDetails instance from a input string.
    /// </summary>
    /// <param name="level">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>TransitDetails instance</returns>
    internal static TransitDetails ParseTransitDetails(int level, string input)
    {
        // An empty string gives null, but a null input throws NullReferenceException at this call.
        if (!input.Equals(String.Empty))
        {
            string[] members = TokenHelper.SplitByToken(level, input);
            // A wrong count nulls the whole details object, so the calling step keeps its other
            // fields but gets no transit data.
            if (!(members.Length == ItemCount))
                return null;

            // get TransitDetails instance for responseDirectionsResult object
            return new TransitDetails()
            {
                ArrivalStop = ParseTransitStopHelper.ParseTransitStop(level + 1, members[(int) ItemOption.ArrivalStop]),
                DepartureStop = ParseTransitStopHelper.ParseTransitStop(level + 1, members[(int)ItemOption.DepartureStop]),
                ArrivalTime = DateTimeParser.ParseDateTime(level + 1, members[(int) ItemOption.ArrivalTime]),
                DepartureTime = DateTimeParser.ParseDateTime(level + 1, members[(int) ItemOption.DepartureTime]),
                HeadSign = TokenHelper.NullIfSentinel(members[(int) ItemOption.HeadSign]),
                HeadWay = TokenHelper.ParseNullableInt(members[(int) ItemOption.HeadWay]),
                Line = TransitLineParser.ParseTransitLine(level + 1, members[(int) ItemOption.Line]),
                NumberOfStops = TokenHelper.ParseNullableInt(members[(int) ItemOption.NumberOfStops])
            };
        }

        return null;
    }
    #endregion
}
