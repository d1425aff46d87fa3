using System;
using Calvobex.GoogleMap.Directions.Results;

/// <summary>
/// This class parses transit fare information.
/// </summary>
internal class TransitFareParser
{
    #region define enum for member
    private enum ItemOption
    {
        Currency,
        Value
    }
    #endregion

    #region define class static member
    private static readonly int ItemCount = Enum.GetValues(typeof(ItemOption)).Length;
    #endregion

    #region define internal method
    /// <summary>
    /// Get a TransitFare instance from a input string.
    /// </summary>
    /// <param name="level">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>TransitFare instance</returns>
    internal static TransitFare ParseTransitFare(int level, string input)
    {
        if (!input.Equals(String.Empty))
        {
            string[] members = TokenHelper.SplitByToken(level + 1, input);
            if (!(members.Length == ItemCount))
                return null;

            // get TransitFare instance for responseDirectionsResult object
            return new TransitFare()
            {
                Currency = TokenHelper.NullIfSentinel(members[(int) ItemOption.Currency]),
                Value = TokenHelper.ParseNullableDouble(members[(int)ItemOption.Value])
            };
        }

        return null;
    }
    #endregion
}
