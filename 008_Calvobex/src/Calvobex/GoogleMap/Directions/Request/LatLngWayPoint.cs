using System;

namespace Calvobex.GoogleMap.Directions.Request
{
    /// <summary>
    ///     Geocoded WayPoint
    /// </summary>
    public class LatLngWayPoint : IWayPoint
    {
        /// <summary>
        ///     Geocoded WGS 84 latitude coordinate
        /// </summary>
        public double Lat { get; set; }

        /// <summary>
        ///     <para>Geocoded WGS 84 longitude coordinate</para>
        /// </summary>
        public double Lng { get; set; }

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
        /// <param name="lat">Geocoded WGS 84 latitude coordinate</param>
        /// <param name="lng">Geocoded WGS 84 longitude coordinate</param>
        /// <param name="stopover">Stop flag</param>
        public LatLngWayPoint(double lat, double lng, bool stopover)
        {
            this.Lat = lat;
            this.Lng = lng;
            this.Stopover = stopover;
        }
    }
}

/// <summary>
///     Provides a type converter to convert <see cref="Calvobex.GoogleMap.Directions.Request.LatLngWayPoint" />
///     object to and from various other representations.
/// </summary>
internal class LatLngWayPointFormatter
{
    /// <summary>
    ///     <see cref="Calvobex.GoogleMap.Directions.Request.LatLngWayPoint" /> to string
    /// </summary>
    /// <param name="indexSpan">
    ///     Index of the first
    ///     <para>
    ///         <see cref="Calvobex.GoogleMap.Directions.Request.LatLngWayPoint.Lat" />'s
    ///         property
    ///     </para>
    /// </param>
    /// <param name="item">
    ///     <see cref="Calvobex.GoogleMap.Directions.Request.LatLngWayPoint" /> to convert
    /// </param>
    /// <returns>
    ///     A string
    ///     <para>Returns an empty string if the source item is null</para>
    /// </returns>
    internal static string FormatLatLngWayPoint(int indexSpan
        , Calvobex.GoogleMap.Directions.Request.LatLngWayPoint item)
    {
        if (item is null)
            return string.Empty;

        string word = TokenHelper.GetToken(indexSpan);
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append(TokenHelper.FormatNullableBool(new double?(item.Lat)));
        stringBuilder.Append(word);
        stringBuilder.Append(TokenHelper.FormatNullableBool(new double?(item.Lng)));
        stringBuilder.Append(word);
        stringBuilder.Append(TokenHelper.FormatNullableBool(new bool?(item.Stopover)));
        return stringBuilder.ToString();
    }
}
