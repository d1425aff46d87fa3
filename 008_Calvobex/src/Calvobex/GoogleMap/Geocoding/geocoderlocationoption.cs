namespace Calvobex.GoogleMap.Geocoding
{
    /// <summary>
    /// Holds the accuracy of the returned coordinates.
    /// </summary>
    public enum GeocoderLocationOption
    {
        /// <summary>
        /// Accuracy: Holds the precise geocoded result..
        /// </summary>
        RoofTop,
        /// <summary>
        /// Accuracy: Holds a range of accuracy...
        /// </summary>
        RangeInterpolated,
        /// <summary>
        /// Accuracy: Holds the aproximate center of the geocoded result...
        /// </summary>
        GeometricCenter,
        /// <summary>
        /// Accuracy: Holds the approximate geocoded result that does not fit in any of the other three categories.
        /// </summary>
        Approximate
    }
}
