using System;
using System.Collections.Generic;
using Calvobex.GoogleMap.Directions.Results;

/// <summary>
/// This class parses transit agency information.
/// </summary>
internal class TransitAgencyParser
{
    #region define enum for member
    private enum ItemOption
    {
        Name,
        Url,
        Phone
    }
    #endregion

    #region define class static member
    private static readonly int ItemCount = System.Enum.GetValues(typeof(ItemOption)).Length;
    #endregion

    #region define internal method
    /// <summary>
    /// Get a TransitAgency instance from a input string.
    /// </summary>
    /// <param name="level">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>TransitAgency instance</returns>
    internal static TransitAgency ParseTransitAgency(int level, string input)
    {
        if (!input.Equals(String.Empty))
        {
            string[] members = TokenHelper.SplitByToken(level, input);
            if (!(members.Length == ItemCount))
                return null;

            // get TransitAgency instance for responseDirectionsResult object
            return new TransitAgency()
            {
                Name = TokenHelper.NullIfSentinel(members[(int) ItemOption.Name]),
                Url = TokenHelper.NullIfSentinel(members[(int) ItemOption.Url]),
                Phone = TokenHelper.NullIfSentinel(members[(int) ItemOption.Phone])
            };
        }

        return null;
    }

    /// <summary>
    /// Get a List instance of TransitAgency from a input string.
    /// </summary>
    /// <param name="level">nesting level</param>
    /// <param name="input">input string</param>
    /// <returns>List of TransitAgency instance</returns>
    internal static List<TransitAgency> ParseTransitAgencies(int level, string input)
    {
        if (!input.Equals(String.Empty))
        {
            string[] collection = TokenHelper.SplitByToken(level, input);

            if (!(collection.Length > 0))
                return null;

            List<TransitAgency> transitAgencyCollection = new List<TransitAgency>();

            for (int i=0; i<collection.Length; i++)
            {
                string item = collection[i];

                TransitAgency transitAgency = ParseTransitAgency(level + 1, item);
                if (transitAgency != null)
                {
                    transitAgencyCollection.Add(transitAgency);
                }
            }

            if (transitAgencyCollection.Count > 0)
            {
                return transitAgencyCollection;
            }
        }

        return null;
    }
    #endregion
}
