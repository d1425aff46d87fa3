/*
 * Converts colours and geometries between WPF, Mapsui, GeoJSON.Net and NetTopologySuite, measures
 * and edits Mapsui shapes, picks a label point inside a polygon and renders map views into PNG or
 * PDF memory streams. Most measuring and conversion methods first pass coordinates through
 * Program.Transformation from a source CRS code (3857 by default) to 4326. They then treat X as
 * longitude and Y as latitude in degrees, which the spherical formulas require. The label search
 * turns the polygon into jagged [ring][vertex][x,y] arrays and drives a priority queue of nested
 * Cell objects, each computing its own signed distance to the outline. Editing methods change
 * vertex objects in place, so callers see the change on the geometry they passed in.
 */
using Calvobex.GoogleMap.GeoData;
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Geometries.Utilities;
using Mapsui.Layers;
using Mapsui.Projection;
using Mapsui.Rendering;
using Mapsui.Rendering.Skia;
using Mapsui.Rendering.Skia.Extensions;
using Mapsui.Styles;
using Mapsui.Utilities;
using Mapsui.Widgets;
using NetTopologySuite.Algorithm;
using SkiaSharp;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Media;
using CoordinateNts = NetTopologySuite.Geometries.Coordinate;
using CoordinateSystem = iSiMAN5.App.Controls.Map.CoordinateSystem;
using EnvelopeNts = NetTopologySuite.Geometries.Envelope;
using GeoJointLineString = GeoJSON.Net.Geometry.LineString;
using GeoJointMultiLineString = GeoJSON.Net.Geometry.MultiLineString;
using GeoJointMultiPoint = GeoJSON.Net.Geometry.MultiPoint;
using GeoJointPoint = GeoJSON.Net.Geometry.Point;
using GeoJointPolygon = GeoJSON.Net.Geometry.Polygon;
using GeoPosition = GeoJSON.Net.Geometry.Position;
using LineStringNts = NetTopologySuite.Geometries.LineString;
using PointNts = NetTopologySuite.Geometries.Point;

namespace iSiMAN5.App.Extensions
{
    internal static partial class MapsuiExtensions
    {
        /// <summary>
        /// Millimetres per PDF point: 72 points per inch and 25.4 mm per inch give about 0.3528 mm.
        /// </summary>
        internal const float PDF_PT_MM = 1f / 72 * 25.4f;
        /// <summary>
        /// Millimetres per screen pixel at 96 pixels per inch, about 0.2646 mm.
        /// </summary>
        internal const float SCREEN_MM = 1f / 96 * 25.4f;
        /// <summary>
        /// Sphere radius in metres shared by the haversine distance and the destination-point
        /// formula, so distances passed to GetEndPoint must be in the same unit.
        /// </summary>
        private const double EARTH_RADIUS = 6378137;
        /// <summary>
        /// Tolerance used by DoubleEquals and by the zero-area test in GetCentroid.
        /// </summary>
        private const double EPSILON = 1e-8f;

        /// <summary>
        /// Each channel is cast to byte, so only the low byte of each Mapsui channel value is kept.
        /// </summary>
        internal static System.Windows.Media.Color ToWindowsMedia(this Mapsui.Styles.Color color)
        {
            return System.Windows.Media.Color.FromArgb((byte)color.A, (byte)color.R, (byte)color.G, (byte)color.B);
        }

        internal static Mapsui.Styles.Color ToMapsui(this System.Windows.Media.Color color)
        {
            return Mapsui.Styles.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Return a color whose alpha component is derived from <paramref cref="opacity"/>
        /// </summary>
        /// <param name="opacity">Value between 0 .. 100</param>
        internal static Mapsui.Styles.Color ToMapsui(this System.Windows.Media.Color color, int opacity)
        {
            // Clamp to 0..100 before scaling, so 150 becomes 100 and -5 becomes 0.
            opacity = Math.Min(100, opacity);
            opacity = Math.Max(0, opacity);
            // Opacity scales the existing alpha rather than replacing it: alpha 200 at opacity 50
            // gives round(100.0) = 100, and RGB are kept unchanged.
            return Mapsui.Styles.Color.FromArgb((byte)Math.Round(color.A * (opacity / 100d)), color.R, color.G, color.B);
        }

        internal static Polygon ToPolygon(this Quad quad)
        {
            // Copies the quad vertices and repeats the first at the end so the ring is closed;
            // every point is cloned, so the polygon shares no Point objects with the quad.
            var vertices = quad.Vertices.ToList();
            vertices.Add(vertices.First());
            return new Polygon(new LinearRing(vertices.Select(x => x.Clone())));
        }

        internal static BoundingBox ToMapsui(this SKRect rect)
        {
            // The rect's edges go in as Left, Top, Right, Bottom in that order, so no axis is
            // flipped.
            return new BoundingBox(rect.Left, rect.Top, rect.Right, rect.Bottom);
        }

        internal static LatLngBounds ToLatLngBounds(this BoundingBox boundingBox)
        {
            // Null in gives null out; otherwise the bounds are built from the bottom-left and
            // top-right corners with Y passed before X each time.
            if (boundingBox == null)
                return null;
            return new LatLngBounds(boundingBox.BottomLeft.Y, boundingBox.BottomLeft.X, boundingBox.TopRight.Y, boundingBox.TopRight.X);
        }

        internal static double[][][] ToArray(this Polygon polygon)
        {
            // Slot 0 holds the exterior ring and slots 1..n the interior rings in enumeration
            // order, the layout PointToPolygonDist and GetCentroidCell read.
            var result = new double[polygon.NumInteriorRing + 1][][];
            result[0] = polygon.ExteriorRing.ToArray();
            var i = 1;
            foreach (var ring in polygon.InteriorRings)
            {
                result[i] = ring.ToArray();
                i++;
            }
            return result;
        }

        internal static double[][] ToArray(this LinearRing ring)
        {
            // Each vertex becomes a two-element [x, y] array; a closing vertex that repeats the
            // first is kept as its own entry.
            var result = new double[ring.NumPoints][];
            var i = 0;
            foreach (var vertex in ring.Vertices)
            {
                result[i] = new double[2];
                result[i][0] = vertex.X;
                result[i][1] = vertex.Y;
                i++;
            }
            return result;
        }

        /// <summary>
        /// Translates a geometry in place by the vector's X and Y.
        /// </summary>
        internal static void Move(this IGeometry geometry, Point vector)
        {
            // A Circle is moved through its centre and ConstructCircle is then called, so its
            // shape is built again from the new centre instead of its vertices being shifted one
            // by one.
            if (geometry is Controls.Map.Geometries.Circle circle)
            {
                circle.Center.Move(vector);
                circle.ConstructCircle();
            }
            else
            {
                // Every other geometry has each vertex from AllVertices shifted in place; for
                // example (10, 20) moved by (5, -3) becomes (15, 17).
                geometry.AllVertices().ForEach(x =>
                {
                    x.X += vector.X;
                    x.Y += vector.Y;
                });
            }
        }

        /// <summary>
        /// Returns the live vertex list for a line or a polygon's exterior ring, so edits to it
        /// change the geometry; a point gets a new one-item list, and any other type throws
        /// NotSupportedException.
        /// </summary>
        internal static IList<Point> MainVertices(this IGeometry geometry)
        {
            if (geometry is LineString line)
                return line.Vertices;
            if (geometry is Polygon polygon)
                return polygon.ExteriorRing.Vertices;
            if (geometry is Point point)
                return new List<Point>() { point };
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes the first entry that IndexOf matches from the exterior ring and then repairs the
        /// ring so it stays closed; a null or unmatched vertex leaves the polygon unchanged.
        /// </summary>
        internal static void RemoveVertex(this Polygon polygon, Point vertex)
        {
            if (vertex != null)
            {
                var vertices = polygon.MainVertices();
                var index = vertices.IndexOf(vertex);
                if (index >= 0)
                {
                    vertices.RemoveAt(index);
                    var count = vertices.Count;
                    // Removing the first vertex leaves the old closing vertex at the end, so the
                    // last vertex is set onto the new first one to re-close the ring: A,B,C,A
                    // minus A becomes B,C,A and then B,C,B.
                    if (index == 0)
                    {
                        vertices[count - 1].X = vertices[0].X;
                        vertices[count - 1].Y = vertices[0].Y;
                    }
                    else if (index == vertices.Count)
                    {
                        // When the removed entry was the closing one, its index now equals the
                        // count, and the first vertex takes the new last vertex's coordinates so
                        // the ring closes again.
                        vertices[0].X = vertices[count - 1].X;
                        vertices[0].Y = vertices[count - 1].Y;
                    }
                }
            }
        }

        /// <summary>
        /// Closes an open exterior ring by appending a clone of its first vertex; non-polygons and
        /// rings already closed are left unchanged.
        /// </summary>
        internal static void FixPolygon(this IGeometry geometry)
        {
            if (geometry is Polygon polygon)
            {
                var vertices = polygon.MainVertices();
                if (!vertices.First().Equals(vertices.Last()))
                    vertices.Add(vertices.First().Clone());
            }
        }

        /// <summary>
        /// Removes the first matching vertex from a line; no closing repair is needed because a
        /// line is open, and null or unmatched vertices are ignored.
        /// </summary>
        internal static void RemoveVertex(this LineString line, Point vertex)
        {
            if (vertex != null)
            {
                var vertices = line.MainVertices();
                var index = vertices.IndexOf(vertex);
                if (index >= 0)
                    vertices.RemoveAt(index);
            }
        }

        /// <summary>
        /// Builds a closed rectangle from Min through (MaxX, MinY), Max and (MinX, MaxY).
        /// </summary>
        internal static Polygon ToPolygon(this BoundingBox boundingBox)
        {
            var result = new Polygon();
            result.ExteriorRing.Vertices.Add(boundingBox.Min.Clone());
            result.ExteriorRing.Vertices.Add(new Point(boundingBox.Max.X, boundingBox.Min.Y));
            result.ExteriorRing.Vertices.Add(boundingBox.Max.Clone());
            result.ExteriorRing.Vertices.Add(new Point(boundingBox.Min.X, boundingBox.Max.Y));
            // Closes the ring with a clone of the StartPoint, so the first and last entries are
            // separate Point instances with the same coordinates.
            result.ExteriorRing.Vertices.Add(result.ExteriorRing.StartPoint.Clone());
            return result;
        }

        /// <summary>
        /// Maps each exterior vertex through the viewport into screen coordinates in a new polygon;
        /// interior rings are not carried over.
        /// </summary>
        internal static Polygon WorldToScreen(this Polygon polygon, IReadOnlyViewport viewport)
        {
            return new Polygon(new LinearRing(polygon.MainVertices().Select(x => viewport.WorldToScreen(x))));
        }

        /// <summary>
        /// Builds a square of side size centred on the point: each corner lies half a diagonal,
        /// size·√2/2, from the centre at bearings 45, 135, 225 and 315, and the first corner
        /// repeats to close the ring. Size 100 puts corners about 70.71 from the centre. The crs
        /// defaults to 4326 here, unlike GetEndPoint's 3857.
        /// </summary>
        internal static Polygon CreateSquare(this Point point, double size, int crs = CoordinateSystem.WGS84)
        {
            var length = size * Math.Sqrt(2) / 2;
            return new Polygon(new LinearRing(new[]
            {
                GetEndPoint(point,length,45,crs),
                GetEndPoint(point,length,135,crs),
                GetEndPoint(point,length,225,crs),
                GetEndPoint(point,length,315,crs),
                GetEndPoint(point,length,45,crs)
            }));
        }

        /// <summary>
        /// Creates a new layer of the same runtime type, which needs a parameterless constructor
        /// unless it is a TileLayer, built from the original's Source. MapTo is then called from
        /// the layer onto the clone, and Style is assigned separately afterwards.
        /// </summary>
        internal static ILayer Clone(this ILayer layer)
        {
            var type = layer.GetType();
            ILayer clone;
           
            if (layer is Controls.Map.Layers.TileLayer tile)
            {
                clone = new Controls.Map.Layers.TileLayer(tile.Source);
            }
            else
                clone = (ILayer)Activator.CreateInstance(type);
            layer.MapTo(type, clone, type);
            clone.Style = layer.Style;
            return clone;
        }

        /// <summary>
        /// Samples a circle in the point's own planar units, angles counter-clockwise from the
        /// positive X axis. With increment 1 it makes 360 points plus a closing clone, 361 in
        /// total; with increment 90 the offsets are (r,0), (0,r), (-r,0), (0,-r) and then the first
        /// again.
        /// </summary>
        internal static List<Point> ToCircle(this Point center, double radius, double angleIncrement = 1)
        {
            var circle = new List<Point>();
            for (double angle = 0; angle < 360; angle += angleIncrement)
            {
                var angleRad = angle / 180 * Math.PI;
                circle.Add(new Point(radius * Math.Cos(angleRad) + center.X, radius * Math.Sin(angleRad) + center.Y));
            }
            if (circle.Count > 0 && circle.First() != circle.Last())
                circle.Add(circle.First().Clone());
            return circle;
        }


        /// <summary>
        /// Arc from startAngle to endAngle in degrees, counter-clockwise in planar units; a smaller
        /// endAngle gets 360 added so the arc crosses zero, for example 350 to 10 runs over
        /// 350..370.
        /// </summary>
        internal static List<Point> ToArc(this Point center, double radius, double startAngle, double endAngle, double angleIncrement = 1)
        {
            var arc = new List<Point>();
            if (endAngle < startAngle)
                endAngle += 360;
            // The bound runs one increment past endAngle, and the clamp below makes the last
            // sample land exactly on endAngle: 0 to 2.5 with step 1 yields 0, 1, 2 and 2.5, while
            // 0 to 2 yields 0, 1, 2.
            for (double angle = startAngle; angle < endAngle + angleIncrement; angle += angleIncrement)
            {
                if (angle > endAngle)
                    angle = endAngle;

                // Angles above 360 from the wrap case have 360 subtracted before conversion to
                // radians.
                var angleRad = (angle > 360 ? angle - 360 : angle) / 180 * Math.PI;
                arc.Add(new Point(radius * Math.Cos(angleRad) + center.X, radius * Math.Sin(angleRad) + center.Y));
            }
            return arc;
        }

        /// <summary>
        /// Takes the nearest exterior segment index from Algorithms.GetDistanceAndSegmentIndex and
        /// projects the point onto that segment with CGAlgorithms.ClosestPoint, so the result lies
        /// on the outline.
        /// </summary>
        internal static Point GetClosestPoint(this Polygon polygon, Point point)
        {
            var index = Algorithms.GetDistanceAndSegmentIndex(point, polygon.ExteriorRing.Vertices).Item2;
            var lineSegment = polygon.ExteriorRing.GetSegments()[index];
            return CGAlgorithms.ClosestPoint(point, lineSegment.StartPoint, lineSegment.EndPoint);
        }

        /// <summary>
        /// Sums haversine lengths of consecutive pairs, so fewer than two points give 0; points
        /// must already be longitude/latitude degrees.
        /// </summary>
        private static double ComputeDistance(IList<Point> path)
        {
            double result = 0;

            for (int i = 0; i < path.Count - 1; i++)
            {
                var p1 = path[i];
                var p2 = path[i + 1];
                result += p1.GetDistance(p2);
            }
            return result;
        }

        /// <summary>
        /// Haversine great-circle distance on a sphere of EARTH_RADIUS, with X as longitude and Y
        /// as latitude in degrees.
        /// </summary>
        private static double GetDistance(this Point start, Point end)
        {
            var lat1 = start.Y * Math.PI / 180.0;
            var lon1 = start.X * Math.PI / 180.0;
            var lat2 = end.Y * Math.PI / 180.0;
            // lon2 already holds the longitude difference, the only way longitude enters the
            // formula.
            var lon2 = end.X * Math.PI / 180.0 - lon1;

            var a = Math.Pow(Math.Sin((lat2 - lat1) / 2), 2) + Math.Cos(lat1) *
                    Math.Cos(lat2) * Math.Pow(Math.Sin(lon2 / 2), 2);
            // Central angle in radians from the haversine value a; points one degree of latitude
            // apart give π/180, about 111,319 m after scaling.
            var d = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            return EARTH_RADIUS * d;
        }

        /// <summary>
        /// Converts both points to 4326 and hands them to the private overload, which the call
        /// resolves to because it needs no default argument.
        /// </summary>
        internal static double GetDistance(this Point start, Point end, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            var startPoint = Program.Transformation.Transform(sourceCrs, CoordinateSystem.WGS84, start);
            var endPoint = Program.Transformation.Transform(sourceCrs, CoordinateSystem.WGS84, end);
            return GetDistance(startPoint, endPoint);
        }

        /// <summary>
        /// Perimeter along the exterior ring, including the closing edge when the ring repeats its
        /// first vertex; interior rings are ignored.
        /// </summary>
        internal static double GetDistance(this Polygon polygon, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            var line = Program.Transformation.Transform(sourceCrs, CoordinateSystem.WGS84, polygon);
            var vertices = line.MainVertices();
            return ComputeDistance(vertices);
        }

        internal static double GetDistance(this LineString line, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            var lineT = Program.Transformation.Transform(sourceCrs, CoordinateSystem.WGS84, line);
            var vertices = lineT.MainVertices();
            return ComputeDistance(vertices);
        }

        /// <summary>
        /// Destination point on a sphere from a start, a distance in EARTH_RADIUS units and a
        /// bearing in degrees clockwise from north; the start is converted to 4326 and the result
        /// converted back to crs.
        /// </summary>
        internal static Point GetEndPoint(this Point startPoint, double distance, double bearing, int crs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            startPoint = Program.Transformation.Transform(crs, CoordinateSystem.WGS84, startPoint);
            var lat1 = startPoint.Y * Math.PI / 180.0;
            var lon1 = startPoint.X * Math.PI / 180.0;
            var b = bearing * Math.PI / 180.0;
            // Latitude comes from the angular distance distance/EARTH_RADIUS and the longitude
            // offset from atan2; bearing 0 from the equator with distance EARTH_RADIUS·π/180 lands
            // at latitude 1 with longitude unchanged.
            var endLatRad = Math.Asin(Math.Sin(lat1) * Math.Cos(distance / EARTH_RADIUS) +
                                 Math.Cos(lat1) * Math.Sin(distance / EARTH_RADIUS) * Math.Cos(b));
            var endLonRad = lon1 + Math.Atan2(Math.Sin(b) * Math.Sin(distance / EARTH_RADIUS) * Math.Cos(lat1),
                Math.Cos(distance / EARTH_RADIUS) - Math.Sin(lat1) * Math.Sin(endLatRad));

            var endPoint = new Point(endLonRad * (180 / Math.PI), endLatRad * (180 / Math.PI));
            return Program.Transformation.Transform(CoordinateSystem.WGS84, crs, endPoint);
        }

        /// <summary>
        /// Spherical area of the exterior ring after conversion to 4326; holes are not subtracted.
        /// </summary>
        internal static double GetArea(this Polygon polygon, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            var pol = Program.Transformation.Transform(sourceCrs, CoordinateSystem.WGS84, polygon);
            var vertices = pol.MainVertices();
            return ComputeArea(vertices);
        }

        /// <summary>
        /// The line's vertices are treated as a closed ring, because ComputeSignedArea wraps from
        /// the last point back to the first.
        /// </summary>
        internal static double GetArea(this LineString line, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            var lineT = Program.Transformation.Transform(sourceCrs, CoordinateSystem.WGS84, line);
            var vertices = lineT.MainVertices();
            return ComputeArea(vertices);
        }

        /// <summary>
        /// The absolute value gives clockwise and counter-clockwise rings the same positive area.
        /// </summary>
        internal static double ComputeArea(IList<Point> path)
        {
            return Math.Abs(ComputeSignedArea(path));
        }

        /// <summary>
        /// Sums, edge by edge, the signed area of the triangle each edge forms with the pole; rings
        /// of fewer than three points return 0.
        /// </summary>
        private static double ComputeSignedArea(IList<Point> path)
        {
            int size = path.Count;
            if (size < 3)
            {
                return 0;
            }
            double total = 0;
            // Starting from the last point makes the first pair the closing edge, so open and
            // closed rings give the same sum; a repeated closing vertex adds an edge with zero
            // longitude change and contributes 0.
            var prev = path[size - 1];
            // Stores the tangent of half the colatitude instead of the latitude, the form
            // PolarTriangleArea takes: latitude 0 gives tan(π/4) = 1 and latitude 90 gives 0.
            var prevTanLat = Math.Tan((Math.PI / 2 - ToRadians(prev.Y)) / 2);
            var prevLng = ToRadians(prev.X);
            foreach (Point point in path)
            {
                var tanLat = Math.Tan((Math.PI / 2 - ToRadians(point.Y)) / 2);
                var lng = ToRadians(point.X);
                total += PolarTriangleArea(tanLat, lng, prevTanLat, prevLng);
                prevTanLat = tanLat;
                prevLng = lng;
            }
            // The summed unit-sphere area is multiplied by a fixed factor to give the result.
            return (total * 4.0680631590769E13);
        }

        /// <summary>
        /// Signed unit-sphere area of the triangle between the pole and one edge, from the two
        /// half-colatitude tangents and the longitude difference; its sign follows the edge
        /// direction.
        /// </summary>
        private static double PolarTriangleArea(double tan1, double lng1, double tan2, double lng2)
        {
            var deltaLng = lng1 - lng2;
            var t = tan1 * tan2;
            return 2 * Math.Atan2(t * Math.Sin(deltaLng), 1 + t * Math.Cos(deltaLng));
        }
        private static double ToRadians(double input)
        {
            return input * Math.PI / 180;
        }

        /// <summary>
        /// Finds the inside point farthest from the outline. It covers the bounding box with square
        /// cells, then keeps splitting the cell with the highest possible distance until no cell
        /// can beat the best by more than precision, in the polygon's own units.
        /// </summary>
        internal static Point GetPolyLabelPoint(this Polygon polygon, double precision = 1)
        {
            var poly = polygon.ToArray();
            var bbox = polygon.BoundingBox;
            var width = bbox.Width;
            var height = bbox.Height;
            var left = bbox.MinX;
            var right = bbox.MaxX;
            var bottom = bbox.MinY;
            var top = bbox.MaxY;

            // Starting cells are squares with side equal to the shorter box dimension; h is the
            // half-side, which each Cell keeps as H.
            var cellSize = Math.Min(width, height);
            var h = cellSize / 2;

            var cellQueue = new PriorityQueue<double, Cell>();

            // special case for degenerate polygons
            if (DoubleEquals(cellSize, 0)) return new Point(left, bottom);

            // Tiles the box: a 10 by 4 box from the origin gives cellSize 4, h 2 and cells centred
            // at x 2, 6, 10 with y 2, so the last column can reach past the box.
            for (double x = left; x < right; x += cellSize)
            {
                for (double y = bottom; y < top; y += cellSize)
                {
                    var c = new Cell(x + h, y + h, h, poly);
                    // Each cell is queued under Max, the largest distance any point inside it
                    // could reach.
                    cellQueue.Enqueue(c.Max, c);
                }
            }

            // first best guess - centroid point of the polygon
            var result = GetCentroidCell(poly);

            // second guess - bounding box centroid
            var bboxCell = new Cell(left + width / 2, bottom + height / 2, 0, poly);
            // The box centre is probed as a zero-size cell and replaces the centroid guess only
            // when it lies farther inside.
            if (bboxCell.D > result.D) result = bboxCell;

            int numProbes = cellQueue.Count;

            while (cellQueue.Count > 0)
            {
                // pick the most promising cell from the queue
                Cell cell = cellQueue.Dequeue();

                // update the best cell if we found a better one
                if (cell.D > result.D)
                {
                    result = cell;
                }

                // do not drill down further if there's no chance of a better solution
                if (cell.Max - result.D <= precision) continue;

                // split the cell into four cells
                h = cell.H / 2;
                // Quarters the cell: the four children have half its half-size, are centred h away
                // on each axis and are each queued by their own Max.
                var c1 = new Cell(cell.X - h, cell.Y - h, h, poly);
                cellQueue.Enqueue(c1.Max, c1);
                var c2 = new Cell(cell.X + h, cell.Y - h, h, poly);
                cellQueue.Enqueue(c2.Max, c2);
                var c3 = new Cell(cell.X - h, cell.Y + h, h, poly);
                cellQueue.Enqueue(c3.Max, c3);
                var c4 = new Cell(cell.X + h, cell.Y + h, h, poly);
                cellQueue.Enqueue(c4.Max, c4);
                numProbes += 4;
            }
            // Returns the centre of the best cell, within precision of the farthest inside point
            // the search could reach.
            return new Point(result.X, result.Y);
        }

        /// <summary>
        /// signed distance from point to polygon outline (negative if point is outside)
        /// </summary>
        private static double PointToPolygonDist(double x, double y, double[][][] polygon)
        {
            // Even-odd ray casting over all rings: each edge crossed by a ray towards +X flips
            // inside, so a point within a hole ends up outside, and the same loop keeps the
            // nearest edge distance.
            var inside = false;
            double minDistSq = double.PositiveInfinity;

            for (var k = 0; k < polygon.Length; k++)
            {
                var ring = polygon[k];

                // j trails i and starts at the last vertex, so every consecutive pair including
                // last-to-first is visited.
                for (int i = 0, len = ring.Length, j = len - 1; i < len; j = i++)
                {
                    var a = ring[i];
                    var b = ring[j];

                    // The first test needs the edge to straddle y, which also excludes horizontal
                    // edges before dividing by b[1] - a[1]; the second checks that the crossing
                    // lies to the right of x.
                    if ((a[1] > y != b[1] > y) &&
                        (x < (b[0] - a[0]) * (y - a[1]) / (b[1] - a[1]) + a[0]))
                    {
                        inside = !inside;
                    }

                    minDistSq = Math.Min(minDistSq, GetSegDistSq(x, y, a, b));
                }
            }

            // Positive inside and negative outside; the centre of a 10 by 10 square gives +5.
            return (inside ? 1 : -1) * (double)Math.Sqrt(minDistSq);
        }

        /// <summary>
        /// squared distance from a point to a segment
        /// </summary>
        private static double GetSegDistSq(double px, double py, double[] a, double[] b)
        {
            // Projects the point onto the segment's line and clamps: t of 0 or less keeps a, t
            // above 1 uses b, otherwise the foot of the perpendicular.
            double x = a[0], y = a[1];
            double dx = b[0] - x, dy = b[1] - y;

            // A zero-length segment skips the projection and measures straight to a, avoiding a
            // division by zero.
            if (!DoubleEquals(dx, 0) || !DoubleEquals(dy, 0))
            {

                // Segment (0,0)-(10,0) and point (4,3) give t = 40/100 = 0.4, nearest point (4,0)
                // and a squared distance of 9.
                var t = ((px - x) * dx + (py - y) * dy) / (dx * dx + dy * dy);

                if (t > 1)
                {
                    x = b[0];
                    y = b[1];

                }
                else if (t > 0)
                {
                    x += dx * t;
                    y += dy * t;
                }
            }

            dx = px - x;
            dy = py - y;

            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Area-weighted shoelace centroid of the exterior ring only; area collects 3·f, so
        /// dividing the weighted sums by it yields the centroid directly.
        /// </summary>
        private static Cell GetCentroidCell(double[][][] polygon)
        {
            double area = 0;
            double xResult = 0;
            double yResult = 0;
            var ring = polygon[0];

            for (int i = 0, len = ring.Length, j = len - 1; i < len; j = i++)
            {
                var a = ring[i];
                var b = ring[j];
                var f = a[0] * b[1] - b[0] * a[1];
                xResult += (a[0] + b[0]) * f;
                yResult += (a[1] + b[1]) * f;
                area += f * 3;
            }
            // A ring with zero area falls back to its first vertex.
            if (DoubleEquals(area, 0)) return new Cell(ring[0][0], ring[0][1], 0, polygon);
            return new Cell(xResult / area, yResult / area, 0, polygon);
        }

        //Check if both doubles are same
        private static bool DoubleEquals(double a, double b)
        {
            return Math.Abs(a - b) < EPSILON;
        }

        /// <summary>
        /// Shoelace centroid of the exterior ring, null when its summed area is within EPSILON of
        /// zero. The area sign cancels between sums and divisor, so either winding works: square
        /// (0,0), (2,0), (2,2), (0,2) gives (1,1).
        /// </summary>
        public static Point GetCentroid(this Polygon polygon)
        {
            double area = 0;
            double xResult = 0;
            double yResult = 0;
            var points = polygon.ExteriorRing.Vertices;

            for (int i = 0, j = points.Count - 1; i < points.Count; j = i++)
            {
                var a = points[i].X * points[j].Y - points[j].X * points[i].Y;
                area += a;
                xResult += (points[i].X + points[j].X) * a;
                yResult += (points[i].Y + points[j].Y) * a;
            }

            if (Math.Abs(area) < EPSILON) return null;

            area *= 3;
            return new Point(xResult / area, yResult / area);
        }

        /// <summary>
        /// Direction from start to end in degrees counter-clockwise from the positive X axis, in
        /// -180..180 from Atan2; (0,0) to (0,1) gives 90.
        /// </summary>
        internal static double GetAngle(this Point start, Point end)
        {
            return Math.Atan2(end.Y - start.Y, end.X - start.X) * 180 / Math.PI;
        }

        /// <summary>
        /// Unsigned angle at b between the directions to a and to c, 0..180 degrees.
        /// </summary>
        internal static double GetAngle(this Point a, Point b, Point c)
        {
            return Math.Abs(a.GetAngle2(b, c));
        }
        internal static double GetAngle2(this Point a, Point b, Point c)
        {
            // Both vectors point into b, which gives the same angle as vectors out of b; with a
            // (1,0), b (0,0) and c (0,1), det is 1 and dot 0, so the result is 90.
            var v1 = b - a;
            var v2 = b - c;
            var det = v1.X * v2.Y - v2.X * v1.Y;
            var dot = v1.X * v2.X + v1.Y * v2.Y;
            return Math.Atan2(det, dot) * 180 / Math.PI;
        }
        /// <summary>
        /// Initial great-circle bearing in degrees clockwise from north, 0..360, after both points
        /// go to 4326; y holds the second atan2 argument and x the angle in radians. Due east along
        /// the equator gives 90.
        /// </summary>
        internal static double GetBearing(this Point start, Point end, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            var p1 = Program.Transformation.Transform(sourceCrs, CoordinateSystem.WGS84, start);
            var p2 = Program.Transformation.Transform(sourceCrs, CoordinateSystem.WGS84, end);
            var y = Math.Cos(DegreesToRadians(p1.Y)) * Math.Sin(DegreesToRadians(p2.Y)) -
                    Math.Sin(DegreesToRadians(p1.Y)) * Math.Cos(DegreesToRadians(p2.Y)) *
                    Math.Cos(DegreesToRadians(p2.X - p1.X));
            var x = Math.Atan2(Math.Sin(DegreesToRadians(p2.X - p1.X)) * Math.Cos(DegreesToRadians(p2.Y)), y);
            // Adding 2π before the modulo maps -π..π into 0..2π, so -π/2 becomes 3π/2, that is
            // 270.
            return (x + 2 * Math.PI) % (2 * Math.PI) * 180 / Math.PI;
        }
        private static double DegreesToRadians(double angle)
        {
            return angle * Math.PI / 180;
        }

        internal static Point GetMidPoint(this Point start, Point end)
        {
            return new Point((start.X + end.X) / 2, (start.Y + end.Y) / 2);
        }
        /// <summary>
        /// Returns true only when an edge of the geometry crosses an edge of the box as
        /// DetectLineIntersection judges; a single point has no edges to test and gives false.
        /// </summary>
        internal static bool Intersects(this IGeometry geometry, BoundingBox boundingBox)
        {
            var points = geometry.MainVertices();
            var pointsBBox = new List<Point>{
            boundingBox.TopLeft,
            boundingBox.TopRight,
            boundingBox.BottomRight,
            boundingBox.BottomLeft,
            boundingBox.TopLeft};
            for (int i = 0; i < points.Count - 1; i++)
            {
                for (int j = 0; j < pointsBBox.Count - 1; j++)
                {
                    if (DetectLineIntersection(points[i], points[i + 1], pointsBBox[j], pointsBBox[j + 1]))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the segments a1-a2 and b1-b2 cross or touch.
        /// </summary>
        private static bool DetectLineIntersection(Point a1, Point a2, Point b1, Point b2)
        {
            double Cross(Point o, Point p, Point q) => (p.X - o.X) * (q.Y - o.Y) - (p.Y - o.Y) * (q.X - o.X);
            bool OnSegment(Point p, Point q, Point r) => Math.Min(p.X, r.X) <= q.X && q.X <= Math.Max(p.X, r.X) && Math.Min(p.Y, r.Y) <= q.Y && q.Y <= Math.Max(p.Y, r.Y);
            double d1 = Cross(b1, b2, a1), d2 = Cross(b1, b2, a2), d3 = Cross(a1, a2, b1), d4 = Cross(a1, a2, b2);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
                return true;
            return (d1 == 0 && OnSegment(b1, a1, b2)) || (d2 == 0 && OnSegment(b1, a2, b2))
                || (d3 == 0 && OnSegment(a1, b1, a2)) || (d4 == 0 && OnSegment(a1, b2, a2));
        }

        /// <summary>
        /// The point counts as in the ring when NetTopologySuite finds it inside or on the
        /// boundary.
        /// </summary>
        internal static bool IsInRing(this Point point, LinearRing ring)
        {
            var pointCoord = point.ToCoordinate();
            var ringCoord = ring.Vertices.Select(x => x.ToCoordinate()).ToArray();
            return PointLocation.IsInRing(pointCoord, ringCoord) || PointLocation.IsOnLine(pointCoord, ringCoord);
        }

        /// <summary>
        /// Dispatches on the runtime GeoJSON type; any other type gives null, which the
        /// GeometryCollection conversion drops.
        /// </summary>
        internal static Mapsui.Geometries.Geometry ToMapsui(this GeoJSON.Net.Geometry.IGeometryObject geometry, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            if (geometry is GeoJointPoint point)
                return point.ToMapsui(sourceCrs, targetCrs);
            if (geometry is GeoJointMultiPoint multiPoint)
                return multiPoint.ToMapsui(sourceCrs, targetCrs);
            if (geometry is GeoJointLineString line)
                return line.ToMapsui(sourceCrs, targetCrs);
            if (geometry is GeoJointMultiLineString multiLine)
                return multiLine.ToMapsui(sourceCrs, targetCrs);
            if (geometry is GeoJointPolygon polygon)
                return polygon.ToMapsui(sourceCrs, targetCrs);
            if (geometry is GeoJSON.Net.Geometry.MultiPolygon multiPolygon)
                return multiPolygon.ToMapsui(sourceCrs, targetCrs);
            if (geometry is GeoJSON.Net.Geometry.GeometryCollection geometryCollection)
                return geometryCollection.ToMapsui(sourceCrs, targetCrs);
            return null;
        }

        internal static GeoJointPoint ToGeojson(this Point point, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            point = Program.Transformation.Transform(sourceCrs, targetCrs, point);
            // GeoJSON positions take latitude first, so Y is passed before X.
            return new GeoJointPoint(new GeoPosition(point.Y, point.X));
        }

        internal static Point ToMapsui(this GeoJointPoint point, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            return Program.Transformation.Transform(sourceCrs, targetCrs, new Point(point.Coordinates.Longitude, point.Coordinates.Latitude)); ;
        }

        internal static GeoJointMultiPoint ToGeojson(this MultiPoint multiPoint, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {

            return new GeoJointMultiPoint(multiPoint.Points.Select(x => x.ToGeojson(sourceCrs, targetCrs)));
        }

        internal static MultiPoint ToMapsui(this GeoJointMultiPoint multiPoint, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            // Each position becomes an [x, y] pair with longitude first, then one Transform call
            // converts the whole MultiPoint.
            return Program.Transformation.Transform(sourceCrs, targetCrs, new MultiPoint(multiPoint.Coordinates.Select(x => new[] { x.Coordinates.Longitude, x.Coordinates.Latitude })));
        }

        internal static GeoJointLineString ToGeojson(this LineString line, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            line = Program.Transformation.Transform(sourceCrs, targetCrs, line);
            var vertices = line.MainVertices();
            var coords = new List<GeoPosition>();
            foreach (var point in vertices)
            {
                coords.Add(new GeoPosition(point.Y, point.X));
            }
            // Fewer than two positions give null instead of a LineString.
            if (coords.Count < 2)
                return null;

            return new GeoJointLineString(coords);
        }

        internal static LineString ToMapsui(this GeoJointLineString line, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            return Program.Transformation.Transform(sourceCrs, targetCrs, new LineString(line.Coordinates.Select(x => new Point(x.Longitude, x.Latitude))));
        }

        internal static MultiLineString ToMapsui(this GeoJointMultiLineString multiLine, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            var multiLineString = new MultiLineString();
            foreach (var iLine in multiLine.Coordinates)
            {
                multiLineString.LineStrings.Add(iLine.ToMapsui(sourceCrs, targetCrs));
            }
            return multiLineString;
        }

        internal static GeoJointPolygon ToGeojson(this Polygon polygon, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            polygon = Program.Transformation.Transform(sourceCrs, targetCrs, polygon);
            var vertices = polygon.MainVertices();
            var coords = new List<GeoPosition>();
            foreach (var point in vertices)
            {
                coords.Add(new GeoPosition(point.Y, point.X));
            }
            // Fewer than four positions, the minimum for a closed triangle, give null; only the
            // exterior ring is written, so holes are dropped.
            if (coords.Count < 4)
                return null;
            return new GeoJointPolygon(new GeoJointLineString[] { new GeoJointLineString(coords) });
        }

        internal static Mapsui.Geometries.Polygon ToMapsui(this GeoJointPolygon polygon, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            // The first GeoJSON ring becomes the exterior and the rest interior rings, with
            // longitude as X.
            var exterior = new LinearRing(polygon.Coordinates.First().Coordinates.Select(x => new Point(x.Longitude, x.Latitude)));
            var interiors = new List<LinearRing>();
            foreach (var interior in polygon.Coordinates.Skip(1))
            {
                interiors.Add(new LinearRing(interior.Coordinates.Select(x => new Point(x.Longitude, x.Latitude))));
            }
            return Program.Transformation.Transform(sourceCrs, targetCrs, new Polygon(exterior, interiors));
        }

        internal static MultiPolygon ToMapsui(this GeoJSON.Net.Geometry.MultiPolygon multiPolygon, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            var result = new MultiPolygon();
            foreach (var polygon in multiPolygon.Coordinates)
            {
                result.Polygons.Add(polygon.ToMapsui(sourceCrs, targetCrs));
            }
            return result;
        }

        internal static Mapsui.Geometries.GeometryCollection ToMapsui(this GeoJSON.Net.Geometry.GeometryCollection geometryCollection, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            var result = new Mapsui.Geometries.GeometryCollection();
            foreach (var iGeometry in geometryCollection.Geometries)
            {
                var geometry = iGeometry.ToMapsui(sourceCrs, targetCrs);
                if (geometry != null)
                    result.Collection.Add(geometry);
            }
            return result;
        }

        internal static PointNts ToNts(this Point point, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            point = Program.Transformation.Transform(sourceCrs, targetCrs, point);
            return new PointNts(point.X, point.Y);
        }

        /// <summary>
        /// Copies the coordinates as they are, with no CRS conversion.
        /// </summary>
        internal static CoordinateNts ToCoordinate(this Point point)
        {
            return new CoordinateNts(point.X, point.Y);
        }

        internal static Point ToMapsui(this PointNts point, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            return Program.Transformation.Transform(sourceCrs, targetCrs, new Point(point.X, point.Y)); ;
        }

        internal static NetTopologySuite.Geometries.MultiPoint ToNts(this MultiPoint multiPoint, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            return new NetTopologySuite.Geometries.MultiPoint(multiPoint.Points.Select(x => x.ToNts(sourceCrs, targetCrs)).ToArray());
        }

        internal static LineStringNts ToNts(this LineString line, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            line = Program.Transformation.Transform(sourceCrs, targetCrs, line);
            var vertices = line.MainVertices();
            var coords = new List<CoordinateNts>();
            foreach (var point in vertices)
            {
                coords.Add(new CoordinateNts(point.X, point.Y));
            }
            if (coords.Count < 2)
                return null;

            return new LineStringNts(coords.ToArray());
        }

        internal static LineString ToMapsui(this LineStringNts line, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            return Program.Transformation.Transform(sourceCrs, targetCrs, new LineString(line.Coordinates.Select(x => new Point(x.X, x.Y))));
        }

        internal static NetTopologySuite.Geometries.Polygon ToNts(this Polygon polygon, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            polygon = Program.Transformation.Transform(sourceCrs, targetCrs, polygon);
            var vertices = polygon.MainVertices();
            var coords = new List<CoordinateNts>();
            foreach (var point in vertices)
            {
                coords.Add(new CoordinateNts(point.X, point.Y));
            }
            // A closed ring needs at least four coordinates, so fewer give null; holes are not
            // converted.
            if (coords.Count < 4)
                return null;

            return new NetTopologySuite.Geometries.Polygon(new NetTopologySuite.Geometries.LinearRing(coords.ToArray()));
        }

        internal static Polygon ToMapsui(this NetTopologySuite.Geometries.Polygon polygon, int sourceCrs = CoordinateSystem.SPHERICAL_MERCATOR, int targetCrs = CoordinateSystem.SPHERICAL_MERCATOR)
        {
            // Only the shell is converted, so holes are dropped.
            return Program.Transformation.Transform(sourceCrs, targetCrs, new Polygon(new LinearRing(polygon.Shell.Coordinates.Select(x => new Point(x.X, x.Y)))));
        }

        internal static EnvelopeNts ToEnvelope(this BoundingBox box)
        {
            // The NetTopologySuite envelope takes x1, x2, y1, y2, so both X bounds come before the
            // Y bounds.
            return new EnvelopeNts(box.MinX, box.MaxX, box.MinY, box.MaxY);
        }
        /// <summary>
        /// Renders into a raster surface the size of the viewport, with fractional sizes truncated,
        /// and returns the encoded image in a new MemoryStream that the caller owns.
        /// </summary>
        internal static MemoryStream RenderToBitmapStream(this IRenderer renderer, IReadOnlyViewport viewport, IEnumerable<ILayer> layers, IEnumerable<IWidget> widgets = null, Mapsui.Styles.Color background = null)
        {
            var width = (int)viewport.Width;
            var height = (int)viewport.Height;

            using (var surface = SKSurface.Create(new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Unpremul)))
            {
                // Surface creation can yield null, for example for a zero size, and then no stream
                // is returned.
                if (surface == null)
                    return null;

                // Clears to the background before rendering so uncovered areas get that colour.
                if (background != null)
                    surface.Canvas.Clear(background.ToSkia(1));

                renderer.Render(surface.Canvas, viewport, layers, widgets ?? new List<IWidget>(), background);

                using (var image = surface.Snapshot())
                using (var data = image.Encode()) // PNG is a lossless format
                {
                    // After SaveTo the stream sits at its end, so a reader needs to seek to 0
                    // first.
                    var stream = new MemoryStream();
                    data.SaveTo(stream);
                    return stream;
                }
            }
        }

        /// <summary>
        /// Writes a one-page PDF whose page is the viewport size times scale, and scales the canvas
        /// by the same factor so the view fills the page; an 800 by 600 viewport at scale 2 gives a
        /// 1600 by 1200 point page.
        /// </summary>
        internal static MemoryStream RenderToPdfStream(this IRenderer renderer, SKDocumentPdfMetadata metadata, IReadOnlyViewport viewport, IEnumerable<ILayer> layers, IEnumerable<IWidget> widgets = null, Mapsui.Styles.Color background = null, float scale = 1)
        {
            var stream = new MemoryStream();
            using (var pdfDocument = SKDocument.CreatePdf(stream, metadata))
            using (var pdfCanvas = pdfDocument.BeginPage((float)viewport.Width * scale, (float)viewport.Height * scale))
            {
                pdfCanvas.Scale(scale);
                renderer.Render(pdfCanvas, viewport, layers, widgets ?? new List<IWidget>(), background);
                // EndPage and Close run before the canvas and document are disposed so the PDF is
                // complete in the stream, which is returned positioned at its end.
                pdfDocument.EndPage();
                pdfDocument.Close();
                return stream;
            }
        }

        /// <summary>
        /// Search cell for the label point: centre X and Y, half-size H, signed distance D from the
        /// centre to the outline, and Max = D + H·√2, since no point in the cell lies farther than
        /// H·√2 from its centre.
        /// </summary>
        private class Cell
        {
            public double X { get; private set; }
            public double Y { get; private set; }
            public double H { get; private set; }
            public double D { get; private set; }
            public double Max { get; private set; }
            public Cell(double x, double y, double h, double[][][] polygon)
            {
                X = x;
                Y = y;
                H = h;
                D = PointToPolygonDist(X, Y, polygon);
                // A cell with D 3 and H 2 has Max 3 + 2.83 = 5.83.
                Max = D + H * (double)Math.Sqrt(2);
            }
        }
    }
}
