namespace Calvobex.GoogleMap.DataLayers.Geometries
{
    /// <summary>
    /// The data feature geometry type
    /// </summary>
    public enum EGeometryType : byte
    {
        /// <summary>
        /// Point
        /// </summary>
        Point,

        /// <summary>
        /// Multi-point
        /// </summary>
        MultiPoint,

        /// <summary>
        /// Line-string
        /// </summary>
        LineString,

        /// <summary>
        /// Multi line-string
        /// </summary>
        MultiLineString,

        /// <summary>
        /// Polygon
        /// </summary>
        Polygon,

        /// <summary>
        /// Multi polygon
        /// </summary>
        MultiPolygon,

        /// <summary>
        /// Geometry collection
        /// </summary>
        GeometryCollection
    }
}
