using System;
using Calvobex.GoogleMap.Directions.Results;

/// <summary>
/// This class parses distance text and value.
/// </summary>
internal class DistanceParser
{
    #region define enum for member
    private enum ItemOption
    {
        Text,
        Value
    }
    #endregion

    #region define class static member
    private static readonly int ItemCount = Enum.GetValues(typeof(ItemOption)).Length;
    #endregion

    #region define internal method
    /// <summary>
    /// Get a Distance instance from a input string.
    /// </summary>
    /// <param name="level">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>Distance instance</returns>
    internal static Distance ParseDistance(int level, string input)
    {
        if (!input.Equals(String.Empty))
        {
            string[] members = TokenHelper.SplitByToken(level, input);
            if (!(members.Length == ItemCount))
                return null;

            // get Distance instance for responseDirectionsResult object
            return new Distance()
            {
                Text = TokenHelper.NullIfSentinel(members[(int) ItemOption.Text]),
                Value = TokenHelper.ParseNullableDouble(members[(int) ItemOption.Value]),
            };
        }

        return null;
    }
    #endregion
}
