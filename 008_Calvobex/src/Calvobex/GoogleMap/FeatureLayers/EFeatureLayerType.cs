/*
 * Layer kinds numbered by position from Icon at zero. Several kinds are followed by a Clusterable
 * twin one higher, so CharPin is 7 and ClusterableCharPin is 8.
 */
namespace Calvobex.GoogleMap.FeatureLayers
{
    /// <summary>
    /// The group feature layer type.
    /// </summary>
    public enum EFeatureLayerType
    {
        /// <summary>
        /// Memberships layer holding icon-markers.
        /// </summary>
        Icon,
        /// <summary>
        /// Values are positional, so inserting a member here shifts every later number.
        /// </summary>
        ClusterableIcon,
        Polyline,
        Polygon,
        Heatmap,
        Circle,
        Rectangle,
        CharPin,
        ClusterableCharPin,
        DotPin,
        ClusterableDotPin,
        IconPin,
        ClusterableIconPin,
        TextPin,
        ClusterableTextPin,
        Pin1,
        ClusterablePin1,
        Pin2,
        ClusterablePin2,
        Pin3,
        ClusterablePin3,
        Pin4,
        ClusterablePin4
    }
}
