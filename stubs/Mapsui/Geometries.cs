// Stand-in for package Mapsui 2.x (Mapsui.Geometries): the served Mapsui 5 has no net48 build and dropped
// these types. The geometry here is real: envelopes, distances, containment, WKB and WKT.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Mapsui.Geometries
{
    /// <summary>
    /// Vector geometry types with envelopes, distances, containment tests and rotation. Geometry
    /// sends AsBinary, AsText and the two parse methods to the WellKnownBinary and WellKnownText
    /// classes. Equality compares the runtime type and the vertex sequence, and Point overrides
    /// this with its own coordinate test. Each collection type works through its Parts sequence,
    /// which is Collection in GeometryCollection and the typed list in each subclass.
    /// </summary>
    public interface IGeometry
    {
        BoundingBox BoundingBox { get; }
        IEnumerable<Point> AllVertices();
        double Distance(Point point);
        bool Contains(Point point);
        bool IsEmpty();
        byte[] AsBinary();
        string AsText();
        Geometry Clone();
        IGeometry Copy();
    }

    public abstract class Geometry : IGeometry, IEquatable<Geometry>
    {
        public BoundingBox BoundingBox => GetBoundingBox();
        public abstract BoundingBox GetBoundingBox();
        public abstract IEnumerable<Point> AllVertices();
        public abstract double Distance(Point point);
        public abstract bool IsEmpty();
        public Geometry Clone() => Copy();
        public abstract Geometry Copy();
        IGeometry IGeometry.Copy() => Copy();

        public virtual bool Contains(Point point) => Distance(point) == 0;

        public byte[] AsBinary() => WellKnownBinary.GeometryToWKB.Write(this);
        public string AsText() => WellKnownText.GeometryToWKT.Write(this);
        public override string ToString() => AsText();

        public static Geometry GeomFromWKB(byte[] wkb) => WellKnownBinary.GeometryFromWKB.Parse(wkb);
        public static Geometry GeomFromText(string wkt) => WellKnownText.GeometryFromWKT.Parse(wkt);

        public virtual bool Equals(Geometry other) =>
            other != null && GetType() == other.GetType() && AllVertices().SequenceEqual(other.AllVertices(), PointComparer.Instance);

        public override bool Equals(object obj) => obj is Geometry g && Equals(g);
        public override int GetHashCode() => AllVertices().Aggregate(GetType().GetHashCode(), (h, p) => h * 31 + p.GetHashCode());

        private class PointComparer : IEqualityComparer<Point>
        {
            public static readonly PointComparer Instance = new PointComparer();
            public bool Equals(Point a, Point b) => a.Equals(b);
            public int GetHashCode(Point p) => p.GetHashCode();
        }
    }

    public class Point : Geometry, IComparable<Point>
    {
        public Point() : this(0, 0) { }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Point(Point p) : this(p.X, p.Y) { }

        public double X { get; set; }
        public double Y { get; set; }

        public double this[uint index]
        {
            get => index == 0 ? X : index == 1 ? Y : throw new ArgumentOutOfRangeException(nameof(index));
            set { if (index == 0) X = value; else if (index == 1) Y = value; else throw new ArgumentOutOfRangeException(nameof(index)); }
        }

        public double[] ToDoubleArray() => new[] { X, Y };
        public static Point FromDMS(double x, double y) => new Point(x, y);

        public new Point Clone() => new Point(X, Y);
        public override Geometry Copy() => Clone();
        public override BoundingBox GetBoundingBox() => new BoundingBox(X, Y, X, Y);
        public override IEnumerable<Point> AllVertices() { yield return this; }
        public override bool IsEmpty() => double.IsNaN(X) || double.IsNaN(Y);

        public override double Distance(Point point) => Math.Sqrt(Math.Pow(X - point.X, 2) + Math.Pow(Y - point.Y, 2));
        public double Distance(BoundingBox box) => box.Distance(this);

        public bool Equals(Point p) => !(p is null) && p.X == X && p.Y == Y && IsEmpty() == p.IsEmpty();
        public override bool Equals(Geometry other) => other is Point p && Equals(p);
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode();

        public int CompareTo(Point other)
        {
            if (X < other.X || (X == other.X && Y < other.Y)) return -1;
            if (X > other.X || Y > other.Y) return 1;
            return 0;
        }

        public static Point operator +(Point a, Point b) => new Point(a.X + b.X, a.Y + b.Y);
        public static Point operator -(Point a, Point b) => new Point(a.X - b.X, a.Y - b.Y);
        public static Point operator *(Point p, double d) => new Point(p.X * d, p.Y * d);
    }

    public class BoundingBox : IEquatable<BoundingBox>
    {
        public BoundingBox() : this(0, 0, 0, 0) { }

        public BoundingBox(double minX, double minY, double maxX, double maxY)
        {
            Min = new Point(Math.Min(minX, maxX), Math.Min(minY, maxY));
            Max = new Point(Math.Max(minX, maxX), Math.Max(minY, maxY));
        }

        public BoundingBox(Point min, Point max) : this(min.X, min.Y, max.X, max.Y) { }

        public BoundingBox(IEnumerable<Point> points)
        {
            var list = points.ToList();
            Min = new Point(list.Min(p => p.X), list.Min(p => p.Y));
            Max = new Point(list.Max(p => p.X), list.Max(p => p.Y));
        }

        public BoundingBox(IEnumerable<BoundingBox> boxes)
        {
            BoundingBox joined = null;
            foreach (var box in boxes)
                joined = joined == null ? box.Clone() : joined.Join(box);
            joined = joined ?? new BoundingBox();
            Min = joined.Min;
            Max = joined.Max;
        }

        public Point Min { get; set; }
        public Point Max { get; set; }
        public double MinX => Min.X;
        public double MinY => Min.Y;
        public double MaxX => Max.X;
        public double MaxY => Max.Y;
        public double Left => Min.X;
        public double Right => Max.X;
        public double Top => Max.Y;
        public double Bottom => Min.Y;
        public Point TopLeft => new Point(MinX, MaxY);
        public Point TopRight => new Point(MaxX, MaxY);
        public Point BottomLeft => new Point(MinX, MinY);
        public Point BottomRight => new Point(MaxX, MinY);
        public double Width => MaxX - MinX;
        public double Height => MaxY - MinY;
        public double Area => Width * Height;
        public Point Centroid => new Point((MinX + MaxX) / 2, (MinY + MaxY) / 2);
        public bool IsValid => !double.IsNaN(MinX) && !double.IsNaN(MaxX) && MinX <= MaxX && MinY <= MaxY;

        public BoundingBox Clone() => new BoundingBox(MinX, MinY, MaxX, MaxY);

        public BoundingBox Join(BoundingBox box) => box == null ? Clone() :
            new BoundingBox(Math.Min(MinX, box.MinX), Math.Min(MinY, box.MinY), Math.Max(MaxX, box.MaxX), Math.Max(MaxY, box.MaxY));

        public static BoundingBox Join(BoundingBox a, BoundingBox b) => a == null ? b?.Clone() : a.Join(b);

        public BoundingBox Grow(double delta) => Grow(delta, delta);
        public BoundingBox Grow(double deltaX, double deltaY) => new BoundingBox(MinX - deltaX, MinY - deltaY, MaxX + deltaX, MaxY + deltaY);

        public bool Contains(Point p) => p.X >= MinX && p.X <= MaxX && p.Y >= MinY && p.Y <= MaxY;
        public bool Contains(BoundingBox b) => b.MinX >= MinX && b.MaxX <= MaxX && b.MinY >= MinY && b.MaxY <= MaxY;
        public bool Intersects(BoundingBox b) => b.MinX <= MaxX && b.MaxX >= MinX && b.MinY <= MaxY && b.MaxY >= MinY;

        public double Distance(Point p)
        {
            var dx = Math.Max(0, Math.Max(MinX - p.X, p.X - MaxX));
            var dy = Math.Max(0, Math.Max(MinY - p.Y, p.Y - MaxY));
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public Polygon ToPolygon() => new Polygon(new LinearRing(new[] { BottomLeft, TopLeft, TopRight, BottomRight, BottomLeft }));

        public bool Equals(BoundingBox other) => !(other is null) && MinX == other.MinX && MinY == other.MinY && MaxX == other.MaxX && MaxY == other.MaxY;
        public override bool Equals(object obj) => obj is BoundingBox b && Equals(b);
        public override int GetHashCode() => Min.GetHashCode() ^ Max.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1} {2},{3}", MinX, MinY, MaxX, MaxY);
    }

    public class LineString : Geometry
    {
        public LineString() : this(new List<Point>()) { }
        public LineString(IEnumerable<Point> vertices) { Vertices = vertices.ToList(); }
        public LineString(IEnumerable<double[]> points) : this(points.Select(p => new Point(p[0], p[1]))) { }

        public IList<Point> Vertices { get; set; }
        public int NumPoints => Vertices.Count;
        public virtual Point StartPoint => Vertices.Count > 0 ? Vertices[0] : null;
        public virtual Point EndPoint => Vertices.Count > 0 ? Vertices[Vertices.Count - 1] : null;
        public bool IsClosed => Vertices.Count > 0 && StartPoint.Equals(EndPoint);
        public bool IsRing => IsClosed && Vertices.Count >= 4;
        public Point Point(int n) => Vertices[n];

        public double Length
        {
            get
            {
                double length = 0;
                for (var i = 1; i < Vertices.Count; i++) length += Vertices[i - 1].Distance(Vertices[i]);
                return length;
            }
        }

        public override BoundingBox GetBoundingBox() => Vertices.Count == 0 ? null :
            new BoundingBox(Vertices.Min(v => v.X), Vertices.Min(v => v.Y), Vertices.Max(v => v.X), Vertices.Max(v => v.Y));

        public override IEnumerable<Point> AllVertices() => Vertices;
        public override bool IsEmpty() => Vertices.Count == 0;
        public new LineString Clone() => (LineString)Copy();
        public override Geometry Copy() => new LineString(Vertices.Select(v => v.Clone()));

        public override double Distance(Point point) =>
            Vertices.Count == 1 ? Vertices[0].Distance(point) : Utilities.Algorithms.GetDistanceAndSegmentIndex(point, Vertices).Item1;

        /// <summary>Each pair of consecutive vertices as a two-point line (sharing the vertices).</summary>
        public IList<LineString> GetSegments()
        {
            var segments = new List<LineString>();
            for (var i = 1; i < Vertices.Count; i++) segments.Add(new LineString(new[] { Vertices[i - 1], Vertices[i] }));
            return segments;
        }
    }

    public class LinearRing : LineString
    {
        public LinearRing() { }
        public LinearRing(IEnumerable<Point> vertices) : base(vertices) { }
        public LinearRing(IEnumerable<double[]> points) : base(points) { }

        /// <summary>Shoelace area, positive whatever the orientation.</summary>
        public double Area => Math.Abs(SignedArea());

        public bool IsCCW() => SignedArea() > 0;

        private double SignedArea()
        {
            double sum = 0;
            for (var i = 0; i < Vertices.Count; i++)
            {
                var a = Vertices[i];
                var b = Vertices[(i + 1) % Vertices.Count];
                sum += a.X * b.Y - b.X * a.Y;
            }
            return sum / 2;
        }

        /// <summary>Even-odd ray casting; points on the boundary count as inside.</summary>
        public bool IsPointWithin(Point p)
        {
            if (base.Distance(p) == 0) return true;
            var inside = false;
            for (int i = 0, j = Vertices.Count - 1; i < Vertices.Count; j = i++)
            {
                var a = Vertices[i];
                var b = Vertices[j];
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }

        public new LinearRing Clone() => (LinearRing)Copy();
        public override Geometry Copy() => new LinearRing(Vertices.Select(v => v.Clone()));
    }

    public class Polygon : Geometry
    {
        public Polygon() : this(new LinearRing()) { }
        public Polygon(LinearRing exteriorRing) : this(exteriorRing, new List<LinearRing>()) { }

        public Polygon(LinearRing exteriorRing, IList<LinearRing> interiorRings)
        {
            ExteriorRing = exteriorRing;
            InteriorRings = interiorRings ?? new List<LinearRing>();
        }

        public LinearRing ExteriorRing { get; set; }
        public IList<LinearRing> InteriorRings { get; set; }
        public int NumInteriorRing => InteriorRings.Count;
        public LinearRing InteriorRing(int n) => InteriorRings[n];
        public double Area => ExteriorRing.Area - InteriorRings.Sum(r => r.Area);

        public override BoundingBox GetBoundingBox() => ExteriorRing?.GetBoundingBox();
        public override IEnumerable<Point> AllVertices() => ExteriorRing.Vertices.Concat(InteriorRings.SelectMany(r => r.Vertices));
        public override bool IsEmpty() => ExteriorRing == null || ExteriorRing.IsEmpty();

        public new Polygon Clone() => (Polygon)Copy();

        public override Geometry Copy() =>
            new Polygon((LinearRing)ExteriorRing.Clone(), InteriorRings.Select(r => (LinearRing)r.Clone()).ToList());

        public override bool Contains(Point point) =>
            ExteriorRing.IsPointWithin(point) && !InteriorRings.Any(r => r.IsPointWithin(point) && r.Distance(point) > 0);

        /// <summary>0 inside the area, else the distance to the nearest ring.</summary>
        public override double Distance(Point point) =>
            Contains(point) ? 0 : new[] { ExteriorRing.Distance(point) }.Concat(InteriorRings.Select(r => r.Distance(point))).Min();

        public Polygon Rotate(double degrees, Point center = null)
        {
            center = center ?? BoundingBox.Centroid;
            LinearRing Turn(LinearRing ring) => new LinearRing(ring.Vertices.Select(v => v.Rotate(degrees, center)));
            return new Polygon(Turn(ExteriorRing), InteriorRings.Select(Turn).ToList());
        }
    }

    public class GeometryCollection : Geometry
    {
        public IList<Geometry> Collection { get; set; } = new List<Geometry>();
        protected virtual IEnumerable<Geometry> Parts => Collection;
        public override Geometry Copy() => new GeometryCollection { Collection = Collection.Select(g => g.Clone()).ToList() };
        public int NumGeometries => Parts.Count();
        public Geometry Geometry(int n) => Parts.ElementAt(n);

        public override BoundingBox GetBoundingBox()
        {
            var boxes = Parts.Select(g => g.BoundingBox).Where(b => b != null).ToList();
            return boxes.Count == 0 ? null : new BoundingBox(boxes);
        }

        public override IEnumerable<Point> AllVertices() => Parts.SelectMany(g => g.AllVertices());
        public override bool IsEmpty() => !Parts.Any() || Parts.All(p => p.IsEmpty());
        public override double Distance(Point point) => Parts.Any() ? Parts.Min(g => g.Distance(point)) : double.MaxValue;
        public override bool Contains(Point point) => Parts.Any(g => g.Contains(point));
    }

    public class MultiPoint : GeometryCollection
    {
        public MultiPoint() { }
        public MultiPoint(IEnumerable<double[]> points) { Points = points.Select(p => new Point(p[0], p[1])).ToList(); }
        public MultiPoint(IEnumerable<Point> points) { Points = points.ToList(); }

        public IList<Point> Points { get; set; } = new List<Point>();
        protected override IEnumerable<Geometry> Parts => Points;
        public new MultiPoint Clone() => (MultiPoint)Copy();
        public override Geometry Copy() => new MultiPoint(Points.Select(p => p.Clone()));
    }

    public class MultiLineString : GeometryCollection
    {
        public IList<LineString> LineStrings { get; set; } = new List<LineString>();
        protected override IEnumerable<Geometry> Parts => LineStrings;
        public new MultiLineString Clone() => (MultiLineString)Copy();
        public override Geometry Copy() => new MultiLineString { LineStrings = LineStrings.Select(l => l.Clone()).ToList() };
    }

    public class MultiPolygon : GeometryCollection
    {
        public IList<Polygon> Polygons { get; set; } = new List<Polygon>();
        protected override IEnumerable<Geometry> Parts => Polygons;
        public new MultiPolygon Clone() => (MultiPolygon)Copy();
        public override Geometry Copy() => new MultiPolygon { Polygons = Polygons.Select(p => p.Clone()).ToList() };
    }

    /// <summary>An encoded image (PNG, JPEG …) placed on a world rectangle.</summary>
    public class Raster : Geometry
    {
        private readonly BoundingBox _box;

        public Raster(System.IO.MemoryStream data, BoundingBox box)
        {
            Data = data;
            _box = box;
        }

        public System.IO.MemoryStream Data { get; }
        public override BoundingBox GetBoundingBox() => _box;
        public override IEnumerable<Point> AllVertices() => new[] { _box.BottomLeft, _box.TopLeft, _box.TopRight, _box.BottomRight };
        public override double Distance(Point point) => _box.Distance(point);
        public override bool IsEmpty() => _box == null;
        public override Geometry Copy() => new Raster(Data, _box.Clone());
    }

    /// <summary>Four corners, e.g. of a rotated window, in world units.</summary>
    public class Quad : Geometry
    {
        public Quad() : this(new Point(), new Point(), new Point(), new Point()) { }

        public Quad(Point bottomLeft, Point topLeft, Point topRight, Point bottomRight)
        {
            BottomLeft = bottomLeft; TopLeft = topLeft; TopRight = topRight; BottomRight = bottomRight;
        }

        public Point BottomLeft { get; set; }
        public Point TopLeft { get; set; }
        public Point TopRight { get; set; }
        public Point BottomRight { get; set; }
        public IEnumerable<Point> Vertices => new[] { BottomLeft, TopLeft, TopRight, BottomRight };

        public BoundingBox ToBoundingBox() => GetBoundingBox();
        public Polygon ToPolygon() => new Polygon(new LinearRing(Vertices.Concat(new[] { BottomLeft }).Select(v => v.Clone())));
        public override BoundingBox GetBoundingBox() =>
            new BoundingBox(Vertices.Min(v => v.X), Vertices.Min(v => v.Y), Vertices.Max(v => v.X), Vertices.Max(v => v.Y));
        public override IEnumerable<Point> AllVertices() => Vertices;
        public override double Distance(Point point) => ToPolygon().Distance(point);
        public override bool Contains(Point point) => ToPolygon().Contains(point);
        public override bool IsEmpty() => false;
        public override Geometry Copy() => new Quad(BottomLeft.Clone(), TopLeft.Clone(), TopRight.Clone(), BottomRight.Clone());
    }

    public static class PointExtensions
    {
        /// <summary>Turns the point counter-clockwise by degrees around center.</summary>
        public static Point Rotate(this Point point, double degrees, Point center)
        {
            var radians = degrees * Math.PI / 180;
            var dx = point.X - center.X;
            var dy = point.Y - center.Y;
            return new Point(center.X + dx * Math.Cos(radians) - dy * Math.Sin(radians),
                center.Y + dx * Math.Sin(radians) + dy * Math.Cos(radians));
        }
    }
}

namespace Mapsui.Geometries.Utilities
{
    public static class Algorithms
    {
        public static double Distance(Point a, Point b) => a.Distance(b);

        /// <summary>Distance from p to the segment a-b.</summary>
        public static double DistancePointLine(Point p, Point a, Point b)
        {
            var dx = b.X - a.X;
            var dy = b.Y - a.Y;
            var len2 = dx * dx + dy * dy;
            if (len2 == 0) return p.Distance(a);
            var t = Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
            return p.Distance(new Point(a.X + t * dx, a.Y + t * dy));
        }

        /// <summary>The shortest distance from point to the polyline and the index of the segment's first vertex.</summary>
        public static (double, int) GetDistanceAndSegmentIndex(Point point, IList<Point> points)
        {
            var best = double.MaxValue;
            var index = 0;
            for (var i = 0; i < points.Count - 1; i++)
            {
                var d = DistancePointLine(point, points[i], points[i + 1]);
                if (d < best)
                {
                    best = d;
                    index = i;
                }
            }
            if (points.Count == 1) best = point.Distance(points[0]);
            return (best, index);
        }

        public static bool IsCCW(IList<Point> ring) => new LinearRing(ring).IsCCW();
    }

    public static class CGAlgorithms
    {
        /// <summary>The point of segment a-b nearest to p.</summary>
        public static Point ClosestPoint(Point p, Point a, Point b)
        {
            var dx = b.X - a.X;
            var dy = b.Y - a.Y;
            var len2 = dx * dx + dy * dy;
            if (len2 == 0) return a.Clone();
            var t = Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
            return new Point(a.X + t * dx, a.Y + t * dy);
        }

        public static double DistancePointLine(Point p, Point a, Point b) => Algorithms.DistancePointLine(p, a, b);
    }
}
