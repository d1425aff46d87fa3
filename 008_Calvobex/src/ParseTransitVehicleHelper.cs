using System;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
///     Provides a type converter to convert <see cref="Calvobex.GoogleMap.Directions.Results.TransitVehicle" />
///     objects to and from various other representations.
/// </summary>
internal class ParseTransitVehicleHelper
{
    /// <summary>
    ///     Number of all Transit Vehicle's properties
    /// </summary>
    private static readonly int Size = System.Enum.GetValues(typeof(ItemOption)).Length;

    /// <summary>
    ///     Provides an enumeration of properties
    /// </summary>
    private enum ItemOption
    {
        /// <summary>
        ///     The <see cref="Calvobex.GoogleMap.Directions.Results.TransitVehicle.Name" />
        ///     item associated with this option
        /// </summary>
        Name,

        /// <summary>
        ///     The <see cref="Calvobex.GoogleMap.Directions.Results.TransitVehicle.Type" />
        ///     item associated with this option
        /// </summary>
        Type,

        /// <summary>
        ///     The <see cref="Calvobex.GoogleMap.Directions.Results.TransitVehicle.Icon" />
        ///     item associated with this option
        /// </summary>
        Icon,

        /// <summary>
        ///     The <see cref="Calvobex.GoogleMap.Directions.Results.TransitVehicle.LocalIcon" />
        ///     item associated with this option
        /// </summary>
        LocalIcon
    }

    /// <summary>
    ///     Transit Vehicle Items to <see cref="Calvobex.GoogleMap.Directions.Results.TransitVehicle" />
    /// </summary>
    /// <param name="indexSpan">
    ///     Index of the first <see cref="Calvobex.GoogleMap.Directions.Results.TransitVehicle" />'s property
    /// </param>
    /// <param name="agencyString">
    ///     Constructed string from the <see cref="Calvobex.GoogleMap.Directions.Results.TransitVehicle" />'s
    ///     properties
    /// </param>
    /// <returns>
    ///     A <see cref="Calvobex.GoogleMap.Directions.Results.TransitVehicle" />
    /// </returns>
    internal static Calvobex.GoogleMap.Directions.Results.TransitVehicle ParseTransitVehicle(int indexSpan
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

        return new Calvobex.GoogleMap.Directions.Results.TransitVehicle
        {
            Name = TokenHelper.NullIfSentinel(agencyItems[(int)ItemOption.Name])
            ,
            Type = ParseVehicleTypeHelper.ParseVehicleType(agencyItems[(int)ItemOption.Type])
            ,
            Icon = TokenHelper.NullIfSentinel(agencyItems[(int)ItemOption.Icon])
            ,
            LocalIcon = TokenHelper
            .NullIfSentinel(agencyItems[(int)ItemOption.LocalIcon])
        };
    }
}
