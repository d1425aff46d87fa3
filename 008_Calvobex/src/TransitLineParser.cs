/*
 * Parses one transit line from level-encoded text into a TransitLine. It needs exactly eight
 * fields: the agency list and the vehicle are parsed one level deeper, and the names, link, icon
 * and two colours are read directly. Empty or malformed input gives null.
 */
using System;
using Calvobex.GoogleMap.Directions.Results;

/// <summary>
/// This class parses transit line information.
/// </summary>
internal class TransitLineParser
{
    #region define enum for member
    /// <summary>
    /// Declaration order fixes which split piece feeds which property, because each member's value
    /// is the array index.
    /// </summary>
    private enum ItemOption
    {
        Name,
        ShortName,
        TransitAgencyCollection,
        Url,
        Icon,
        Color,
        TextColor,
        Vehicle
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
    /// Get a TransitLine instance from a input string.
    /// </summary>
    /// <param name="level">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>TransitLine instance</returns>
    internal static TransitLine ParseTransitLine(int level, string input)
    {
        // An empty string gives null, while a null input throws NullReferenceException here.
        if (!input.Equals(String.Empty))
        {
            string[] members = TokenHelper.SplitByToken(level, input);
            // For example, seven pieces return null, which leaves TransitDetails with a null Line
            // while its other fields are still filled.
            if (!(members.Length == ItemCount))
                return null;

            // get TransitLine instance for responseDirectionsResult object
            return new TransitLine()
            {
                Name = TokenHelper.NullIfSentinel(members[(int) ItemOption.Name]),
                ShortName = TokenHelper.NullIfSentinel(members[(int) ItemOption.ShortName]),
                TransitAgencyCollection = TransitAgencyParser.ParseTransitAgencies(level + 1, members[(int) ItemOption.TransitAgencyCollection]),
                Url = TokenHelper.NullIfSentinel(members[(int) ItemOption.Url]),
                Icon = TokenHelper.NullIfSentinel(members[(int) ItemOption.Icon]),
                Color = ColorParser.ParseColorOrTransparent(members[(int) ItemOption.Color]),
                TextColor = ColorParser.ParseColorOrTransparent(members[(int) ItemOption.TextColor]),
                Vehicle = ParseTransitVehicleHelper.ParseTransitVehicle(level + 1, members[(int) ItemOption.Vehicle])
            };
        }

        return null;
    }
    #endregion
}
