using System;
using Calvobex.GoogleMap.Directions.Results;

/// <summary>
/// This class parses duration text and value.
/// </summary>
internal class DurationParser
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
    /// Get a Duration instance from a input string.
    /// </summary>
    /// <param name="level">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>Duration instance</returns>
    internal static Duration ParseDuration(int level, string input)
    {
        if (!input.Equals(String.Empty))
        {
            string[] propertys = TokenHelper.SplitByToken(level, input);
            if (!(propertys.Length == ItemCount))
                return null;

            // get Duration instance for responseDirectionsResult object
            return new Duration()
            {
                Text = TokenHelper.NullIfSentinel(propertys[(int) ItemOption.Text]),
                Value = TokenHelper.ParseNullableDouble(propertys[(int) ItemOption.Value]),
            };
        }

        return null;
    }
    #endregion
}
