using System;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
///     Provides a type converter to convert <see cref="Calvobex.GoogleMap.Directions.Results.TransitStop" /> objects to and
///     from various other representations.
/// </summary>
internal class ParseTransitStopHelper
{
    /// <summary>
    ///     Number of all Transit Stop's properties
    /// </summary>
    private static readonly int Size = System.Enum.GetValues(typeof(ItemOption)).Length;

    /// <summary>
    ///     Provides an enumeration of properties
    /// </summary>
    private enum ItemOption
    {
        /// <summary>
        ///     The <see cref="Calvobex.GoogleMap.Directions.Results.TransitStop.Name" />
        ///     item associated with this option
        /// </summary>
        Name,

        /// <summary>
        ///     The <see cref="Calvobex.GoogleMap.Directions.Results.TransitStop.Location" />
        ///     item associated with this option
        /// </summary>
        Location
    }

    /// <summary>
    ///     Transit Stop Items to <see cref="Calvobex.GoogleMap.Directions.Results.TransitStop" />
    /// </summary>
    /// <param name="indexSpan">
    ///     Index of the first <see cref="Calvobex.GoogleMap.Directions.Results.TransitStop" />'s property
    /// </param>
    /// <param name="agencyString">
    ///     Constructed string from the <see cref="Calvobex.GoogleMap.Directions.Results.TransitStop" />'s
    ///     properties
    /// </param>
    /// <returns>
    ///     A <see cref="Calvobex.GoogleMap.Directions.Results.TransitStop" />
    /// </returns>
    internal static Calvobex.GoogleMap.Directions.Results.TransitStop ParseTransitStop(int indexSpan
        , string agencyString)
    {
        if (agencyString.Equals(string.Empty))
        {
            return null;
        }

        string[] agencyItems = TokenHelper
            .SplitByToken(indexSpan, agencyString);
        if (agencyItems.Length != Size)
        {
            return null;
        }

        return new Calvobex.GoogleMap.Directions.Results.TransitStop
        {
            Name = TokenHelper.NullIfSentinel(agencyItems[(int)ItemOption.Name])
            ,
            Location = LatLngText
                .ParseLatLng(indexSpan + 1, agencyItems[(int)ItemOption.Location])
        };
    }
}
