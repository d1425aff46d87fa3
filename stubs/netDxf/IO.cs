// Stand-in for package netDxf 2.x (not served here): ASCII DXF reading and writing of the entities in Model.cs.
// Unknown sections, tables, objects and entity types are skipped when reading.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;

namespace netDxf.IO
{
    internal struct CodePair
    {
        public CodePair(int code, string value) { Code = code; Value = value; }
        public int Code { get; }
        public string Value { get; }
        public double Double => double.Parse(Value, NumberStyles.Float, CultureInfo.InvariantCulture);
        public int Int => (int)double.Parse(Value, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    internal static class DxfReader
    {
        private static readonly Dictionary<string, DxfVersion> Versions = new Dictionary<string, DxfVersion>
        {
            ["AC1009"] = DxfVersion.AutoCad12, ["AC1015"] = DxfVersion.AutoCad2000, ["AC1018"] = DxfVersion.AutoCad2004,
            ["AC1021"] = DxfVersion.AutoCad2007, ["AC1024"] = DxfVersion.AutoCad2010, ["AC1027"] = DxfVersion.AutoCad2013,
            ["AC1032"] = DxfVersion.AutoCad2018
        };

        internal static string VersionCode(DxfVersion version) => Versions.FirstOrDefault(v => v.Value == version).Key ?? "AC1015";

        private static IEnumerable<CodePair> Pairs(TextReader reader)
        {
            string code;
            while ((code = reader.ReadLine()) != null)
            {
                var value = reader.ReadLine() ?? throw new FormatException("DXF ends inside a group.");
                if (!int.TryParse(code.Trim(), out var c)) throw new FormatException("Bad DXF group code '" + code + "'.");
                yield return new CodePair(c, value.Trim());
            }
        }

        public static DxfVersion ReadVersion(TextReader reader)
        {
            var previous = new CodePair(-1, "");
            foreach (var pair in Pairs(reader))
            {
                if (previous.Code == 9 && previous.Value == "$ACADVER" && pair.Code == 1)
                    return Versions.TryGetValue(pair.Value, out var v) ? v : DxfVersion.Unknown;
                if (pair.Code == 0 && pair.Value == "ENDSEC") return DxfVersion.Unknown; // the header is over
                previous = pair;
            }
            return DxfVersion.Unknown;
        }

        public static DxfDocument Read(TextReader reader)
        {
            var pairs = Pairs(reader).ToList();
            var doc = new DxfDocument();
            var layers = new Dictionary<string, Layer>(StringComparer.OrdinalIgnoreCase) { ["0"] = doc.Layers[0] };
            var i = 0;
            while (i < pairs.Count)
            {
                if (pairs[i].Code == 0 && pairs[i].Value == "SECTION" && i + 1 < pairs.Count)
                {
                    var name = pairs[i + 1].Value;
                    i += 2;
                    var end = pairs.FindIndex(i, p => p.Code == 0 && p.Value == "ENDSEC");
                    if (end < 0) end = pairs.Count;
                    var body = pairs.GetRange(i, end - i);
                    switch (name)
                    {
                        case "HEADER":
                            // Of the header only $ACADVER is read, so every other variable keeps
                            // the DxfDocument default, where netDxf loads the header variables it
                            // knows.
                            var v = body.SkipWhile(p => !(p.Code == 9 && p.Value == "$ACADVER")).Skip(1).FirstOrDefault();
                            if (Versions.TryGetValue(v.Value ?? "", out var version)) doc.Version = version;
                            break;
                        case "TABLES":
                            // Only LAYER records are taken from TABLES; line types, text styles,
                            // dimension styles and the other tables that netDxf reads are dropped.
                            foreach (var record in Records(body).Where(r => r[0].Value == "LAYER" && r.Any(p => p.Code == 2)))
                            {
                                var layer = ReadLayer(record);
                                layers[layer.Name] = layer;
                                if (layer.Name != "0") doc.Layers.Add(layer);
                                else doc.Layers[0] = layers["0"] = layer;
                            }
                            break;
                        case "BLOCKS":
                            Block block = null;
                            foreach (var group in EntityGroups(Records(body)))
                            {
                                var head = group[0];
                                if (head[0].Value == "BLOCK")
                                {
                                    block = new Block(Get(head, 2) ?? "")
                                    { Origin = new Vector3(GetD(head, 10), GetD(head, 20), GetD(head, 30)) };
                                    doc.Blocks.Add(block);
                                }
                                else if (head[0].Value == "ENDBLK") block = null;
                                else if (block != null)
                                {
                                    var entity = ReadEntity(group, layers, doc.Blocks);
                                    if (entity != null) block.Entities.Add(entity);
                                }
                            }
                            break;
                        case "ENTITIES":
                            foreach (var group in EntityGroups(Records(body)))
                            {
                                var entity = ReadEntity(group, layers, doc.Blocks);
                                if (entity != null) doc.AddEntity(entity);
                            }
                            break;
                    }
                    i = end + 1;
                }
                else i++;
            }
            return doc;
        }

        /// <summary>Splits a section into records, each starting with its code 0 pair.</summary>
        private static List<List<CodePair>> Records(List<CodePair> body)
        {
            var records = new List<List<CodePair>>();
            foreach (var pair in body)
            {
                if (pair.Code == 0) records.Add(new List<CodePair>());
                if (records.Count > 0) records[records.Count - 1].Add(pair);
            }
            return records;
        }

        /// <summary>Keeps POLYLINE with its VERTEX records and SEQEND together.</summary>
        private static IEnumerable<List<List<CodePair>>> EntityGroups(List<List<CodePair>> records)
        {
            for (var i = 0; i < records.Count; i++)
            {
                var group = new List<List<CodePair>> { records[i] };
                // An INSERT with attributes keeps its ATTRIB records in the group only so they are
                // skipped, since ReadEntity uses the first record alone; netDxf reads them into
                // the insert.
                if (records[i][0].Value == "POLYLINE" || records[i][0].Value == "INSERT" && GetI(records[i], 66) == 1)
                {
                    while (i + 1 < records.Count && records[i + 1][0].Value != "SEQEND") group.Add(records[++i]);
                    if (i + 1 < records.Count) i++;
                }
                yield return group;
            }
        }

        /// <summary>
        /// Only name, color, visibility and transparency are taken; the frozen and locked flags of
        /// code 70, the line type and the lineweight, which netDxf reads, are ignored.
        /// </summary>
        private static Layer ReadLayer(List<CodePair> record)
        {
            var layer = new Layer(Get(record, 2));
            var color = (short)GetI(record, 62, 7);
            layer.IsVisible = color >= 0;
            layer.Color = Math.Abs(color);
            var t = record.SkipWhile(p => !(p.Code == 1001 && p.Value == "AcCmTransparency")).Skip(1).FirstOrDefault(p => p.Code == 1071);
            if (t.Code == 1071)
            {
                var alpha = t.Int & 0xFF;
                layer.Transparency = new Transparency((short)Math.Round((1 - alpha / 255.0) * 100));
            }
            return layer;
        }

        private static EntityObject ReadEntity(List<List<CodePair>> group, Dictionary<string, Layer> layers, BlockCollection blocks)
        {
            var e = group[0];
            EntityObject entity;
            Vector3 P(int code) => new Vector3(GetD(e, code), GetD(e, code + 10), GetD(e, code + 20));
            switch (e[0].Value)
            {
                case "LINE": entity = new Line(P(10), P(11)); break;
                case "CIRCLE": entity = new Circle(P(10), GetD(e, 40)); break;
                case "ARC": entity = new Arc(P(10), GetD(e, 40), GetD(e, 50), GetD(e, 51)); break;
                // The start and end parameters (codes 41 and 42) are not read, so every ellipse
                // comes back whole, where netDxf keeps elliptic arcs.
                case "ELLIPSE":
                    var axis = P(11);
                    var major = 2 * Math.Sqrt(axis.X * axis.X + axis.Y * axis.Y + axis.Z * axis.Z);
                    entity = new Ellipse { Center = P(10), MajorAxis = major, MinorAxis = major * GetD(e, 40, 1), Rotation = Math.Atan2(axis.Y, axis.X) * 180 / Math.PI };
                    break;
                case "TEXT": entity = new Text(Get(e, 1) ?? "", P(10), GetD(e, 40, 1)) { Rotation = GetD(e, 50) }; break;
                case "MTEXT":
                    entity = new MText(string.Concat(e.Where(p => p.Code == 3).Select(p => p.Value)) + (Get(e, 1) ?? ""), P(10), GetD(e, 40, 1)) { Rotation = GetD(e, 50) };
                    break;
                case "POINT": entity = new Point(P(10)); break;
                case "LWPOLYLINE":
                    var lw = new LwPolyline { IsClosed = (GetI(e, 70) & 1) == 1, Elevation = GetD(e, 38) };
                    foreach (var (x, y, extra) in Coordinates(e, 10, 20, 42)) lw.Vertexes.Add(new LwPolylineVertex(new Vector2(x, y), extra));
                    entity = lw;
                    break;
                case "POLYLINE":
                    var flags = GetI(e, 70);
                    var vertices = group.Skip(1).Where(r => r[0].Value == "VERTEX").ToList();
                    if ((flags & 64) != 0)
                    {
                        var mesh = new PolyfaceMesh();
                        foreach (var v in vertices)
                        {
                            if ((GetI(v, 70) & 64) != 0) mesh.Vertexes.Add(new PolyfaceMeshVertex(new Vector3(GetD(v, 10), GetD(v, 20), GetD(v, 30))));
                            else mesh.Faces.Add(new[] { (short)GetI(v, 71), (short)GetI(v, 72), (short)GetI(v, 73), (short)GetI(v, 74) });
                        }
                        entity = mesh;
                    }
                    else
                        entity = new Polyline(vertices.Select(v => new Vector3(GetD(v, 10), GetD(v, 20), GetD(v, 30))), (flags & 1) == 1);
                    break;
                // Only the vertex X and Y are taken; Z, the style, the scale and the
                // justification, which netDxf reads, are dropped.
                case "MLINE":
                    var mline = new MLine { IsClosed = (GetI(e, 71) & 2) != 0 };
                    foreach (var (x, y, _) in Coordinates(e, 11, 21, -1)) mline.Vertexes.Add(new MLineVertex(new Vector2(x, y)));
                    entity = mline;
                    break;
                // Only the vertices are read; the faces and edges that follow them, which netDxf
                // reads into the mesh, are left out.
                case "MESH":
                    var m = new Mesh();
                    var start = e.FindIndex(p => p.Code == 92);
                    var count = start < 0 ? 0 : e[start].Int;
                    var coords = e.Skip(start + 1).Where(p => p.Code == 10 || p.Code == 20 || p.Code == 30).Take(count * 3).Select(p => p.Double).ToList();
                    for (var k = 0; k + 2 < coords.Count; k += 3) m.Vertexes.Add(new Vector3(coords[k], coords[k + 1], coords[k + 2]));
                    entity = m;
                    break;
                case "SOLID":
                    entity = new Solid
                    {
                        FirstVertex = new Vector2(GetD(e, 10), GetD(e, 20)), SecondVertex = new Vector2(GetD(e, 11), GetD(e, 21)),
                        ThirdVertex = new Vector2(GetD(e, 12), GetD(e, 22)), FourthVertex = new Vector2(GetD(e, 13), GetD(e, 23))
                    };
                    break;
                case "HATCH": entity = ReadHatch(e); break;
                case "INSERT":
                    // Blocks precede entities in a DXF, so the named block has been read already.
                    var blockName = Get(e, 2) ?? "";
                    entity = new Insert(blocks[blockName] ?? new Block(blockName), P(10))
                    {
                        Scale = new Vector3(GetD(e, 41, 1), GetD(e, 42, 1), GetD(e, 43, 1)),
                        Rotation = GetD(e, 50)
                    };
                    break;
                default: return null;
            }
            var layerName = Get(e, 8) ?? "0";
            if (!layers.TryGetValue(layerName, out var layer)) layers[layerName] = layer = new Layer(layerName);
            entity.Layer = layer;
            entity.IsVisible = GetI(e, 60) == 0;
            entity.Color = (short)GetI(e, 62, 256);
            return entity;
        }

        private static Hatch ReadHatch(List<CodePair> e)
        {
            var hatch = new Hatch(new HatchPattern(Get(e, 2) ?? "SOLID"), GetI(e, 71) == 1);
            var i = e.FindIndex(p => p.Code == 91);
            if (i < 0) return hatch;
            var paths = e[i].Int;
            i++;
            for (var n = 0; n < paths && i < e.Count; n++)
            {
                while (i < e.Count && e[i].Code != 92) i++;
                if (i >= e.Count) break;
                var type = e[i++].Int;
                var path = new HatchBoundaryPath();
                if ((type & 2) != 0)
                {
                    var hasBulge = Next(e, ref i, 72).Int == 1;
                    var closed = Next(e, ref i, 73).Int == 1;
                    var count = Next(e, ref i, 93).Int;
                    var vertexes = new Vector3[count];
                    for (var k = 0; k < count; k++)
                    {
                        var x = Next(e, ref i, 10).Double;
                        var y = Next(e, ref i, 20).Double;
                        var bulge = hasBulge ? Next(e, ref i, 42).Double : 0;
                        vertexes[k] = new Vector3(x, y, bulge);
                    }
                    path.Edges.Add(new HatchBoundaryPath.Polyline { IsClosed = closed, Vertexes = vertexes });
                }
                else
                {
                    var edges = Next(e, ref i, 93).Int;
                    for (var k = 0; k < edges; k++)
                    {
                        var edgeType = Next(e, ref i, 72).Int;
                        // Only line (1) and arc (2) edges are read here; netDxf also reads ellipse
                        // and spline edges.
                        if (edgeType == 1)
                            path.Edges.Add(new HatchBoundaryPath.Line
                            {
                                Start = new Vector2(Next(e, ref i, 10).Double, Next(e, ref i, 20).Double),
                                End = new Vector2(Next(e, ref i, 11).Double, Next(e, ref i, 21).Double)
                            });
                        else if (edgeType == 2)
                            path.Edges.Add(new HatchBoundaryPath.Arc
                            {
                                Center = new Vector2(Next(e, ref i, 10).Double, Next(e, ref i, 20).Double), Radius = Next(e, ref i, 40).Double,
                                StartAngle = Next(e, ref i, 50).Double, EndAngle = Next(e, ref i, 51).Double, IsCounterclockwise = Next(e, ref i, 73).Int == 1
                            });
                    }
                }
                hatch.BoundaryPaths.Add(path);
            }
            return hatch;
        }

        private static CodePair Next(List<CodePair> e, ref int i, int code)
        {
            while (i < e.Count && e[i].Code != code) i++;
            if (i >= e.Count) throw new FormatException("DXF group " + code + " missing.");
            return e[i++];
        }

        /// <summary>Repeated coordinate groups: each xCode starts a vertex, yCode (and extraCode, e.g. a bulge) follow.</summary>
        private static IEnumerable<(double, double, double)> Coordinates(List<CodePair> e, int xCode, int yCode, int extraCode)
        {
            double? x = null, y = null;
            double extra = 0;
            foreach (var p in e)
            {
                if (p.Code == xCode)
                {
                    if (x.HasValue && y.HasValue) yield return (x.Value, y.Value, extra);
                    x = p.Double; y = null; extra = 0;
                }
                else if (p.Code == yCode) y = p.Double;
                else if (p.Code == extraCode) extra = p.Double;
            }
            if (x.HasValue && y.HasValue) yield return (x.Value, y.Value, extra);
        }

        private static string Get(List<CodePair> e, int code) { foreach (var p in e) if (p.Code == code) return p.Value; return null; }
        private static double GetD(List<CodePair> e, int code, double fallback = 0) { foreach (var p in e) if (p.Code == code) return p.Double; return fallback; }
        private static int GetI(List<CodePair> e, int code, int fallback = 0) { foreach (var p in e) if (p.Code == code) return p.Int; return fallback; }
    }

    internal static class DxfWriter
    {
        private static int _handle;

        public static void Write(DxfDocument doc, TextWriter w)
        {
            _handle = 0x100;
            void Pair(int code, object value)
            {
                w.WriteLine(code.ToString(CultureInfo.InvariantCulture).PadLeft(3));
                w.WriteLine(value is double d ? d.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture));
            }

            Pair(0, "SECTION"); Pair(2, "HEADER");
            Pair(9, "$ACADVER"); Pair(1, DxfReader.VersionCode(doc.Version));
            Pair(9, "$HANDSEED"); Pair(5, "FFFFF");
            Pair(0, "ENDSEC");

            // Only the LAYER table is written, and there is no OBJECTS section; netDxf also writes
            // line type, text style and the other tables.
            Pair(0, "SECTION"); Pair(2, "TABLES");
            Pair(0, "TABLE"); Pair(2, "LAYER"); Pair(5, NextHandle()); Pair(70, doc.Layers.Count);
            foreach (var layer in doc.Layers)
            {
                Pair(0, "LAYER"); Pair(5, NextHandle()); Pair(100, "AcDbSymbolTableRecord"); Pair(100, "AcDbLayerTableRecord");
                Pair(2, layer.Name); Pair(70, 0); Pair(62, (short)(layer.IsVisible ? layer.Color : -layer.Color)); Pair(6, "Continuous");
                if (layer.Transparency.Value != 0)
                {
                    Pair(1001, "AcCmTransparency");
                    Pair(1071, 0x02000000 | (int)Math.Round((1 - layer.Transparency.Value / 100.0) * 255));
                }
            }
            Pair(0, "ENDTAB");
            Pair(0, "ENDSEC");

            Pair(0, "SECTION"); Pair(2, "BLOCKS");
            foreach (var block in doc.Blocks)
            {
                Pair(0, "BLOCK"); Pair(5, NextHandle()); Pair(100, "AcDbEntity"); Pair(8, "0"); Pair(100, "AcDbBlockBegin");
                Pair(2, block.Name); Pair(70, 0); Point(Pair, 10, block.Origin); Pair(3, block.Name); Pair(1, "");
                foreach (var entity in block.Entities) WriteEntity(Pair, entity);
                Pair(0, "ENDBLK"); Pair(5, NextHandle()); Pair(100, "AcDbEntity"); Pair(8, "0"); Pair(100, "AcDbBlockEnd");
            }
            Pair(0, "ENDSEC");

            Pair(0, "SECTION"); Pair(2, "ENTITIES");
            foreach (var entity in doc.Entities) WriteEntity(Pair, entity);
            Pair(0, "ENDSEC");
            Pair(0, "EOF");
        }

        private static string NextHandle() => (_handle++).ToString("X");

        private static void Point(Action<int, object> pair, int code, Vector3 v) { pair(code, v.X); pair(code + 10, v.Y); pair(code + 20, v.Z); }
        private static void Point(Action<int, object> pair, int code, Vector2 v) { pair(code, v.X); pair(code + 10, v.Y); pair(code + 20, 0.0); }

        private static void WriteEntity(Action<int, object> pair, EntityObject e)
        {
            void Head(string type, string subclass)
            {
                pair(0, type); pair(5, NextHandle()); pair(100, "AcDbEntity"); pair(8, e.Layer.Name);
                if (!e.IsVisible) pair(60, 1);
                if (e.Color != 256) pair(62, e.Color);
                pair(100, subclass);
            }

            // Ellipse, MLine, Mesh and PolyfaceMesh match no case and are not written, though the
            // reader builds them; netDxf writes these entities.
            switch (e)
            {
                case Line l: Head("LINE", "AcDbLine"); Point(pair, 10, l.StartPoint); Point(pair, 11, l.EndPoint); break;
                case Circle c: Head("CIRCLE", "AcDbCircle"); Point(pair, 10, c.Center); pair(40, c.Radius); break;
                case Arc a: Head("ARC", "AcDbCircle"); Point(pair, 10, a.Center); pair(40, a.Radius); pair(100, "AcDbArc"); pair(50, a.StartAngle); pair(51, a.EndAngle); break;
                case Text t: Head("TEXT", "AcDbText"); Point(pair, 10, t.Position); pair(40, t.Height); pair(1, t.Value ?? ""); if (t.Rotation != 0) pair(50, t.Rotation); break;
                case MText m:
                    Head("MTEXT", "AcDbMText"); Point(pair, 10, m.Position); pair(40, m.Height); pair(71, 7);
                    var text = m.Value ?? "";
                    for (; text.Length > 250; text = text.Substring(250)) pair(3, text.Substring(0, 250));
                    pair(1, text);
                    if (m.Rotation != 0) pair(50, m.Rotation);
                    break;
                case Point p: Head("POINT", "AcDbPoint"); Point(pair, 10, p.Position); break;
                // The Elevation that the reader sets from code 38 is not written back here; netDxf
                // writes it.
                case LwPolyline lw:
                    Head("LWPOLYLINE", "AcDbPolyline"); pair(90, lw.Vertexes.Count); pair(70, lw.IsClosed ? 1 : 0);
                    foreach (var v in lw.Vertexes) { pair(10, v.Position.X); pair(20, v.Position.Y); if (v.Bulge != 0) pair(42, v.Bulge); }
                    break;
                case Polyline pl:
                    Head("POLYLINE", "AcDb3dPolyline"); pair(66, 1); Point(pair, 10, Vector3.Zero); pair(70, 8 | (pl.IsClosed ? 1 : 0));
                    foreach (var v in pl.Vertexes)
                    {
                        pair(0, "VERTEX"); pair(5, NextHandle()); pair(100, "AcDbEntity"); pair(8, e.Layer.Name); pair(100, "AcDbVertex"); pair(100, "AcDb3dPolylineVertex");
                        Point(pair, 10, v.Position); pair(70, 32);
                    }
                    pair(0, "SEQEND"); pair(5, NextHandle()); pair(100, "AcDbEntity"); pair(8, e.Layer.Name);
                    break;
                case Insert i:
                    Head("INSERT", "AcDbBlockReference"); pair(2, i.Block.Name); Point(pair, 10, i.Position);
                    pair(41, i.Scale.X); pair(42, i.Scale.Y); pair(43, i.Scale.Z); pair(50, i.Rotation);
                    break;
                case Hatch h:
                    Head("HATCH", "AcDbHatch"); Point(pair, 10, Vector3.Zero); pair(210, 0.0); pair(220, 0.0); pair(230, 1.0);
                    pair(2, h.Pattern.Name); pair(70, h.Pattern.Fill == HatchFillType.SolidFill ? 1 : 0); pair(71, h.Associative ? 1 : 0);
                    pair(91, h.BoundaryPaths.Count);
                    foreach (var path in h.BoundaryPaths)
                    {
                        if (path.IsPolyline)
                        {
                            var poly = (HatchBoundaryPath.Polyline)path.Edges[0];
                            var bulges = poly.Vertexes.Any(v => v.Z != 0);
                            pair(92, 2 | 1); pair(72, bulges ? 1 : 0); pair(73, poly.IsClosed ? 1 : 0); pair(93, poly.Vertexes.Length);
                            foreach (var v in poly.Vertexes) { pair(10, v.X); pair(20, v.Y); if (bulges) pair(42, v.Z); }
                        }
                        else
                        {
                            pair(92, 1); pair(93, path.Edges.Count);
                            foreach (var edge in path.Edges)
                            {
                                if (edge is HatchBoundaryPath.Line line) { pair(72, 1); pair(10, line.Start.X); pair(20, line.Start.Y); pair(11, line.End.X); pair(21, line.End.Y); }
                                else if (edge is HatchBoundaryPath.Arc arc)
                                {
                                    pair(72, 2); pair(10, arc.Center.X); pair(20, arc.Center.Y); pair(40, arc.Radius);
                                    pair(50, arc.StartAngle); pair(51, arc.EndAngle); pair(73, arc.IsCounterclockwise ? 1 : 0);
                                }
                            }
                        }
                        pair(97, 0);
                    }
                    pair(75, 0); pair(76, 1);
                    if (h.Pattern.Fill == HatchFillType.PatternFill) { pair(52, 0.0); pair(41, 1.0); pair(77, 0); pair(78, 0); }
                    pair(98, 0);
                    break;
                case Solid s:
                    Head("SOLID", "AcDbTrace");
                    Point(pair, 10, s.FirstVertex); Point(pair, 11, s.SecondVertex); Point(pair, 12, s.ThirdVertex); Point(pair, 13, s.FourthVertex);
                    break;
            }
        }
    }
}
