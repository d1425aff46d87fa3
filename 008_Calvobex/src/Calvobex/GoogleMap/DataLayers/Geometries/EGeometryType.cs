/*
 * Lists the geometry kinds; each member's name is written verbatim as the serialized type string.
 */
namespace Calvobex.GoogleMap.DataLayers.Geometries
{
    public enum EGeometryType : byte
    {
        GeometryCollection,
        MultiPoint,
        MultiLineString,
        MultiPolygon,
        Point,
        LineString,
        LinearRing,
        Polygon
    }
}
