/*
 * Provides deep copies of geometry lists, one overload per element type, for the collection and
 * multi-geometry CopyTo methods. Every overload builds a new list of the same length and order,
 * filled with each element's own copy. A null list is passed through as null.
 */
using Calvobex.GoogleMap.DataLayers.Geometries;
using System.Collections.Generic;

internal static class GeometryListExtensions
{
    internal static List<Point> DeepCopy(this List<Point> points)
    {
        if (points == null)
            return null;

        List<Point> copy = new List<Point>();
        foreach (Point point in points)
            copy.Add(point.CopyTo());

        return copy;
    }

    internal static List<LineString> DeepCopy(this List<LineString> lineStrings)
    {
        if (lineStrings == null)
            return null;

        List<LineString> copy = new List<LineString>();
        foreach (LineString lineString in lineStrings)
            copy.Add(lineString.CopyTo());

        return copy;
    }

    internal static List<LinearRing> DeepCopy(this List<LinearRing> rings)
    {
        if (rings == null)
            return null;

        List<LinearRing> copy = new List<LinearRing>();
        foreach (LinearRing ring in rings)
            copy.Add(ring.CopyTo());

        return copy;
    }

    internal static List<Polygon> DeepCopy(this List<Polygon> polygons)
    {
        if (polygons == null)
            return null;

        List<Polygon> copy = new List<Polygon>();
        foreach (Polygon polygon in polygons)
            copy.Add(polygon.CopyTo());

        return copy;
    }

    /// <summary>
    /// Calls the virtual CopyToGeometry, so each element is copied as its concrete kind. A null
    /// result passed to the GeometryCollection constructor becomes an empty list there.
    /// </summary>
    internal static List<Geometry> DeepCopy(this List<Geometry> geometries)
    {
        if (geometries == null)
            return null;

        List<Geometry> copy = new List<Geometry>();
        foreach (Geometry geometry in geometries)
            copy.Add(geometry.CopyToGeometry());

        return copy;
    }
}
