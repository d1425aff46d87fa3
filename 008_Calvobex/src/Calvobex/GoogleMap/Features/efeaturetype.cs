/*
 * Feature kinds whose names recur in EFeatureLayerType at different numbers; Polyline, for
 * example, is 1 here but 2 there.
 */
namespace Calvobex.GoogleMap.Features
{
    /// <summary>
    /// Specifies the type of feature.
    /// </summary>
    public enum EFeatureType
    {
        Icon,
        Polyline,
        Polygon,
        Heatmap,
        Circle,
        Rectangle,
        CharPin,
        DotPin,
        IconPin,
        TextPin,
        Pin1,
        Pin2,
        Pin3,
        Pin4
    }
}
