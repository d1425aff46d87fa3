using System;
using System.Text;

namespace Calvobex.GoogleMap.Directions.Request
{
    /// <summary>
    ///     Geocoded WayPoint
    /// </summary>
    public class AddressWayPoint : IWayPoint
    {
        /// <summary>
        ///     <para>Text Address</para>
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        ///     <para>
        ///         Whether this waypoint is a stop. If the value is false, there won't be a
        ///         split in the display of information for this step.The default value is
        ///         true.
        ///     </para>
        ///     <para>
        ///         Note: This option is available for business accounts paying for a Google
        ///         Maps APIs For Business license, and cannot be used unless a client ID and
        ///         a valid signature are included in the request.
        ///     </para>
        /// </summary>
        public bool Stopover { get; set; }

        /// <summary>
        ///     Class constructor
        /// </summary>
        /// <param name="address">
        ///     <para>Text Address</para>
        /// </param>
        /// <param name="stopover">Stop flag</param>
        public AddressWayPoint(string address, bool stopover)
        {
            this.Address = address;
            this.Stopover = stopover;
        }
    }
}

/// <summary>
///     Provides a type converter to convert <see cref="Calvobex.GoogleMap.Directions.Request.AddressWayPoint" />
///     object to and from various other representations.
/// </summary>
internal class AddressWayPointFormatter
{
    /// <summary>
    ///     <see cref="Calvobex.GoogleMap.Directions.Request.AddressWayPoint" /> to string
    /// </summary>
    /// <param name="indexSpan">
    ///     Index of the first
    ///     <para>
    ///         <see cref="Calvobex.GoogleMap.Directions.Request.AddressWayPoint.Address" />'s
    ///         property
    ///     </para>
    /// </param>
    /// <param name="item">
    ///     <see cref="Calvobex.GoogleMap.Directions.Request.AddressWayPoint" /> to convert
    /// </param>
    /// <returns>
    ///     A string
    ///     <para>Returns an empty string if the source item or its address is null or empty</para>
    /// </returns>
    internal static string FormatAddressWayPoint(int indexSpan
        , Calvobex.GoogleMap.Directions.Request.AddressWayPoint item)
    {
        if (item is null)
        {
            return string.Empty;
        }

        if (string.IsNullOrEmpty(item.Address))
        {
            return string.Empty;
        }

        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append(TokenHelper.FormatString(item.Address));
        stringBuilder.Append(TokenHelper.GetToken(indexSpan));
        stringBuilder.Append(TokenHelper.FormatNullableBool(item.Stopover));
        return stringBuilder.ToString();
    }
}
