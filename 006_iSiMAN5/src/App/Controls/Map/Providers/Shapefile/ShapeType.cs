/*
 * Shape kinds carrying the numeric codes of the ESRI shapefile format, so a code read from a
 * shapefile maps directly onto a member.
 */
namespace iSiMAN5.App.Controls.Map.Providers.Shapefile
{
    public enum ShapeType
    {
        Null = 0,
        Point = 1,
        PolyLine = 3,
        Polygon = 5,
        Multipoint = 8,
        PointZ = 11,
        PolyLineZ = 13,
        PolygonZ = 15,
        MultiPointZ = 18,
        PointM = 21,
        PolyLineM = 23,
        PolygonM = 25,
        MultiPointM = 28,
        MultiPatch = 31
    }
}
