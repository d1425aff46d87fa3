namespace Calvobex.GoogleMap.Features.Markers.Legacy
{
    /// <summary>
    /// Defines a pin containing the dot object.
    /// </summary>
    public class DotPin : LegacyMarker
    {
        /// <summary>
        /// Initializes a new instance of the DotPin class.
        /// </summary>
        public DotPin(double lat, double lng, string description) : base((EFeatureType)ResourceTable.GetInt(14), lat, lng, description)
        {
        }
    }
}
