// Stand-in for package netDxf 2.x (not served here): the document model of the entities the app reads from
// DXF drawings and writes in its DXF export (lines, circles, arcs, ellipses, texts, points, polylines,
// multilines, meshes, hatches, block inserts, solids), with layers and blocks.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;

namespace netDxf
{
    public struct Vector2
    {
        public Vector2(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public static Vector2 Zero => new Vector2(0, 0);
        public override string ToString() => X + ", " + Y;
    }

    public struct Vector3
    {
        public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static Vector3 Zero => new Vector3(0, 0, 0);
        public override string ToString() => X + ", " + Y + ", " + Z;
    }

    public class Transparency
    {
        public Transparency() { }
        public Transparency(short value) { Value = value; }

        /// <summary>0 (opaque) to 90; 100 is not drawn at all.</summary>
        public short Value { get; set; }
    }

    public class DxfDocument
    {
        private readonly List<EntityObject> _entities = new List<EntityObject>();

        public DxfDocument() : this(DxfVersion.AutoCad2000) { }

        public DxfDocument(DxfVersion version)
        {
            Version = version;
            Layers.Add(Layer.Default);
        }

        public DxfVersion Version { get; set; }
        public List<Layer> Layers { get; } = new List<Layer>();
        public BlockCollection Blocks { get; } = new BlockCollection();

        public IEnumerable<EntityObject> Entities => _entities;
        public IEnumerable<Line> Lines => _entities.OfType<Line>();
        public IEnumerable<Circle> Circles => _entities.OfType<Circle>();
        public IEnumerable<Arc> Arcs => _entities.OfType<Arc>();
        public IEnumerable<Ellipse> Ellipses => _entities.OfType<Ellipse>();
        public IEnumerable<Text> Texts => _entities.OfType<Text>();
        public IEnumerable<MText> MTexts => _entities.OfType<MText>();
        public IEnumerable<Point> Points => _entities.OfType<Point>();
        public IEnumerable<Polyline> Polylines => _entities.OfType<Polyline>();
        public IEnumerable<LwPolyline> LwPolylines => _entities.OfType<LwPolyline>();
        public IEnumerable<MLine> MLines => _entities.OfType<MLine>();
        public IEnumerable<PolyfaceMesh> PolyfaceMeshes => _entities.OfType<PolyfaceMesh>();
        public IEnumerable<Mesh> Meshes => _entities.OfType<Mesh>();
        public IEnumerable<Hatch> Hatches => _entities.OfType<Hatch>();
        public IEnumerable<Insert> Inserts => _entities.OfType<Insert>();
        public IEnumerable<Solid> Solids => _entities.OfType<Solid>();

        public void AddEntity(EntityObject entity)
        {
            if (entity is Insert insert && !Blocks.Contains(insert.Block)) Blocks.Add(insert.Block);
            if (!Layers.Contains(entity.Layer)) Layers.Add(entity.Layer);
            _entities.Add(entity);
        }

        public void AddEntity(IEnumerable<EntityObject> entities)
        {
            foreach (var entity in entities) AddEntity(entity);
        }

        public bool RemoveEntity(EntityObject entity) => _entities.Remove(entity);

        /// <summary>Writes the document as ASCII DXF; false when the file cannot be written.</summary>
        public bool Save(string file)
        {
            try
            {
                using (var writer = new System.IO.StreamWriter(file, false, new System.Text.UTF8Encoding(false)))
                    IO.DxfWriter.Write(this, writer);
                return true;
            }
            catch (System.IO.IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>Reads an ASCII DXF file; null when it cannot be read.</summary>
        public static DxfDocument Load(string file)
        {
            try
            {
                using (var reader = new System.IO.StreamReader(file, true))
                    return IO.DxfReader.Read(reader);
            }
            catch (System.IO.IOException) { return null; }
            catch (FormatException) { return null; }
        }

        /// <summary>The $ACADVER of the file, Unknown when it has none or cannot be read.</summary>
        public static DxfVersion CheckDxfFileVersion(string file)
        {
            try
            {
                using (var reader = new System.IO.StreamReader(file, true))
                    return IO.DxfReader.ReadVersion(reader);
            }
            catch (System.IO.IOException) { return DxfVersion.Unknown; }
        }
    }

    public class BlockCollection : Collection<Block>
    {
        public Block this[string name] => this.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
        public bool Contains(string name) => this[name] != null;
    }
}

namespace netDxf.Header
{
    public enum DxfVersion
    {
        Unknown = 0, AutoCad12, AutoCad2000, AutoCad2004, AutoCad2007, AutoCad2010, AutoCad2013, AutoCad2018
    }
}

namespace netDxf.Tables
{
    public class Layer
    {
        public Layer(string name) { Name = name; }
        public static Layer Default => new Layer("0");
        public string Name { get; }
        public bool IsVisible { get; set; } = true;
        public short Color { get; set; } = 7;
        public Transparency Transparency { get; set; } = new Transparency(0);
        public override bool Equals(object obj) => obj is Layer l && string.Equals(l.Name, Name, StringComparison.OrdinalIgnoreCase);
        public override int GetHashCode() => Name.ToUpperInvariant().GetHashCode();
    }
}

namespace netDxf.Blocks
{
    public class Block
    {
        public Block(string name) : this(name, null) { }

        public Block(string name, IEnumerable<EntityObject> entities)
        {
            Name = name;
            if (entities != null) Entities.AddRange(entities);
        }

        public string Name { get; }
        public Vector3 Origin { get; set; }
        public List<EntityObject> Entities { get; } = new List<EntityObject>();
    }
}

namespace netDxf.Entities
{
    public abstract class EntityObject
    {
        public Layer Layer { get; set; } = Layer.Default;
        public bool IsVisible { get; set; } = true;
        public short Color { get; set; } = 256; // by layer
    }

    public class Line : EntityObject
    {
        public Line() { }
        public Line(Vector2 startPoint, Vector2 endPoint) : this(new Vector3(startPoint.X, startPoint.Y, 0), new Vector3(endPoint.X, endPoint.Y, 0)) { }
        public Line(Vector3 startPoint, Vector3 endPoint) { StartPoint = startPoint; EndPoint = endPoint; }
        public Vector3 StartPoint { get; set; }
        public Vector3 EndPoint { get; set; }
    }

    public class Circle : EntityObject
    {
        public Circle() { }
        public Circle(Vector2 center, double radius) : this(new Vector3(center.X, center.Y, 0), radius) { }
        public Circle(Vector3 center, double radius) { Center = center; Radius = radius; }
        public Vector3 Center { get; set; }
        public double Radius { get; set; }
    }

    public class Arc : EntityObject
    {
        public Arc() { }
        public Arc(Vector3 center, double radius, double startAngle, double endAngle) { Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle; }
        public Vector3 Center { get; set; }
        public double Radius { get; set; }
        /// <summary>Degrees, counter-clockwise from the X axis.</summary>
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
    }

    public class Ellipse : EntityObject
    {
        public Vector3 Center { get; set; }
        /// <summary>Full length of the major axis.</summary>
        public double MajorAxis { get; set; }
        public double MinorAxis { get; set; }
        /// <summary>Degrees of the major axis from the X axis.</summary>
        public double Rotation { get; set; }
    }

    public class Text : EntityObject
    {
        public Text() { }
        public Text(string text, Vector3 position, double height) { Value = text; Position = position; Height = height; }
        public string Value { get; set; }
        public Vector3 Position { get; set; }
        public double Height { get; set; } = 1;
        public double Rotation { get; set; }
    }

    public class MText : EntityObject
    {
        public MText() { }
        public MText(string text, Vector2 position, double height) : this(text, new Vector3(position.X, position.Y, 0), height) { }
        public MText(string text, Vector3 position, double height) { Value = text; Position = position; Height = height; }

        /// <summary>Raw MText content; "\P" is a paragraph break.</summary>
        public string Value { get; set; }
        public Vector3 Position { get; set; }
        public double Height { get; set; } = 1;
        public double Rotation { get; set; }
    }

    public class Point : EntityObject
    {
        public Point() { }
        public Point(Vector3 position) { Position = position; }
        public Vector3 Position { get; set; }
    }

    public class PolylineVertex
    {
        public PolylineVertex(Vector3 position) { Position = position; }
        public Vector3 Position { get; set; }
    }

    /// <summary>A 3D polyline (POLYLINE with VERTEX records).</summary>
    public class Polyline : EntityObject
    {
        public Polyline() { }
        public Polyline(IEnumerable<Vector3> vertexes, bool isClosed = false) { Vertexes.AddRange(vertexes.Select(v => new PolylineVertex(v))); IsClosed = isClosed; }
        public List<PolylineVertex> Vertexes { get; } = new List<PolylineVertex>();
        public bool IsClosed { get; set; }
    }

    public class LwPolylineVertex
    {
        public LwPolylineVertex(Vector2 position, double bulge = 0) { Position = position; Bulge = bulge; }
        public Vector2 Position { get; set; }
        public double Bulge { get; set; }
    }

    public class LwPolyline : EntityObject
    {
        public LwPolyline() { }
        public LwPolyline(IEnumerable<Vector2> vertexes, bool isClosed = false) { Vertexes.AddRange(vertexes.Select(v => new LwPolylineVertex(v))); IsClosed = isClosed; }
        public List<LwPolylineVertex> Vertexes { get; } = new List<LwPolylineVertex>();
        public bool IsClosed { get; set; }
        public double Elevation { get; set; }
    }

    public class MLineVertex
    {
        public MLineVertex(Vector2 position) { Position = position; }
        public Vector2 Position { get; }
    }

    public class MLine : EntityObject
    {
        public List<MLineVertex> Vertexes { get; } = new List<MLineVertex>();
        public bool IsClosed { get; set; }
    }

    public class PolyfaceMeshVertex
    {
        public PolyfaceMeshVertex(Vector3 position) { Position = position; }
        public Vector3 Position { get; set; }
    }

    public class PolyfaceMesh : EntityObject
    {
        public List<PolyfaceMeshVertex> Vertexes { get; } = new List<PolyfaceMeshVertex>();
        public List<short[]> Faces { get; } = new List<short[]>();
    }

    public class Mesh : EntityObject
    {
        public List<Vector3> Vertexes { get; } = new List<Vector3>();
    }

    public class Solid : EntityObject
    {
        public Vector2 FirstVertex { get; set; }
        public Vector2 SecondVertex { get; set; }
        public Vector2 ThirdVertex { get; set; }
        public Vector2 FourthVertex { get; set; }
    }

    public class Insert : EntityObject
    {
        public Insert(Block block) : this(block, Vector3.Zero) { }
        public Insert(Block block, Vector3 position) { Block = block ?? throw new ArgumentNullException(nameof(block)); Position = position; }
        public Block Block { get; }
        public Vector3 Position { get; set; }
        public Vector3 Scale { get; set; } = new Vector3(1, 1, 1);
        /// <summary>Degrees.</summary>
        public double Rotation { get; set; }
    }

    public enum HatchFillType { SolidFill = 1, PatternFill = 0 }

    public class HatchPattern
    {
        public HatchPattern(string name) { Name = name; }
        public string Name { get; }
        public HatchFillType Fill => Name == "SOLID" ? HatchFillType.SolidFill : HatchFillType.PatternFill;
        public static HatchPattern Solid => new HatchPattern("SOLID");
        public static HatchPattern Line => new HatchPattern("LINE");
        public static HatchPattern Net => new HatchPattern("NET");
        public static HatchPattern Dots => new HatchPattern("DOTS");
    }

    public class Hatch : EntityObject
    {
        public Hatch(HatchPattern pattern, bool associative) : this(pattern, null, associative) { }

        public Hatch(HatchPattern pattern, IEnumerable<HatchBoundaryPath> paths, bool associative)
        {
            Pattern = pattern;
            Associative = associative;
            if (paths != null) foreach (var path in paths) BoundaryPaths.Add(path);
        }

        public HatchPattern Pattern { get; set; }
        public bool Associative { get; }
        public ObservableCollection<HatchBoundaryPath> BoundaryPaths { get; } = new ObservableCollection<HatchBoundaryPath>();
    }

    public class HatchBoundaryPath
    {
        public abstract class Edge { }

        public class Line : Edge
        {
            public Vector2 Start { get; set; }
            public Vector2 End { get; set; }
        }

        public class Arc : Edge
        {
            public Vector2 Center { get; set; }
            public double Radius { get; set; }
            public double StartAngle { get; set; }
            public double EndAngle { get; set; }
            public bool IsCounterclockwise { get; set; } = true;
        }

        public class Polyline : Edge
        {
            /// <summary>X, Y and the bulge in Z.</summary>
            public Vector3[] Vertexes { get; set; } = new Vector3[0];
            public bool IsClosed { get; set; }
        }

        internal HatchBoundaryPath() { }

        /// <summary>Boundary from entities: lines, arcs, circles and lightweight polylines become edges.</summary>
        public HatchBoundaryPath(IEnumerable<EntityObject> edges)
        {
            foreach (var entity in edges)
            {
                switch (entity)
                {
                    case LwPolyline lw:
                        Edges.Add(new Polyline { IsClosed = lw.IsClosed, Vertexes = lw.Vertexes.Select(v => new Vector3(v.Position.X, v.Position.Y, v.Bulge)).ToArray() });
                        break;
                    case Entities.Line l:
                        Edges.Add(new Line { Start = new Vector2(l.StartPoint.X, l.StartPoint.Y), End = new Vector2(l.EndPoint.X, l.EndPoint.Y) });
                        break;
                    case Entities.Circle c:
                        Edges.Add(new Arc { Center = new Vector2(c.Center.X, c.Center.Y), Radius = c.Radius, StartAngle = 0, EndAngle = 360 });
                        break;
                    case Entities.Arc a:
                        Edges.Add(new Arc { Center = new Vector2(a.Center.X, a.Center.Y), Radius = a.Radius, StartAngle = a.StartAngle, EndAngle = a.EndAngle });
                        break;
                    // An Ellipse reaches this branch and throws in this stub, unlike netDxf, whose
                    // own boundary path turns an ellipse entity into an ellipse edge.
                    default:
                        throw new ArgumentException("Entity " + entity.GetType().Name + " cannot be a hatch boundary.", nameof(edges));
                }
            }
        }

        public List<Edge> Edges { get; } = new List<Edge>();
        public bool IsPolyline => Edges.Count == 1 && Edges[0] is Polyline;
    }
}
