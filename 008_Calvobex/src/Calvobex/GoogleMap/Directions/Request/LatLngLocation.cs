using System;

namespace Calvobex.GoogleMap.Directions.Request
{
    /// <summary>
    ///     Geocoded WGS 84 latitude, longitude coordinate
    /// </summary>
    public class LatLngLocation : ILocation
    {
        /// <summary>
        ///     Geocoded WGS 84 latitude coordinate
        /// </summary>
        public double Lat { get; set; }

        /// <summary>
        ///     Geocoded WGS 84 longitude coordinate
        /// </summary>
        public double Lng { get; set; }

        /// <summary>
        ///     Class constructor
        /// </summary>
        /// <param name="lat">
        ///     Geocoded WGS 84 latitude coordinate
        /// </param>
        /// <param name="lng">
        ///     Geocoded WGS 84 longitude coordinate
        /// </param>
        public LatLngLocation(double lat, double lng)
        {
            this.Lat = lat;
            this.Lng = lng;
        }
    }
}

/// <summary>
///     Provides a type converter to convert <see cref="Calvobex.GoogleMap.Directions.Request.LatLngLocation" />
///     objects to and from various other representations.
/// </summary>
internal class LatLngLocationFormatter
{
    /// <summary>
    ///     <see cref="Calvobex.GoogleMap.Directions.Request.LatLngLocation" />to string
    /// </summary>
    /// <param name="indexSpan">
    ///     Index of the first
    ///     <para>
    ///         <see cref="Calvobex.GoogleMap.Directions.Request.LatLngLocation.Lat" />'s
    ///         property
    ///     </para>
    /// </param>
    /// <param name="item">
    ///     <see cref="Calvobex.GoogleMap.Directions.Request.LatLngLocation" /> to convert
    /// </param>
    /// <returns>
    ///     A string
    ///     <para>Returns an empty string if the source item is null</para>
    /// </returns>
    internal static string FormatLatLngLocation(int indexSpan
        , Calvobex.GoogleMap.Directions.Request.LatLngLocation item)
    {
        if (item is null)
            return string.Empty;

        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append(TokenHelper.FormatNullableBool(new double?(item.Lat)));
        stringBuilder.Append(TokenHelper.GetToken(indexSpan));
        stringBuilder.Append(TokenHelper.FormatNullableBool(new double?(item.Lng)));
        return stringBuilder.ToString();
    }
}
