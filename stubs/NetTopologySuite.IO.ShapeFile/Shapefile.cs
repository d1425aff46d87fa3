// Stand-in for package NetTopologySuite.IO.ShapeFile (not served here): its ShapefileDataReader/-Writer and
// dBase header API, handing the file work on to the served NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;

namespace NetTopologySuite.IO
{
    public class DbaseFieldDescriptor
    {
        public string Name { get; set; }
        /// <summary>C (character), N (numeric), F (float), L (logical) or D (date).</summary>
        public char DbaseType { get; set; }
        public int Length { get; set; }
        public int DecimalCount { get; set; }

        public Type Type
        {
            get
            {
                switch (DbaseType)
                {
                    case 'N': return DecimalCount == 0 ? (Length <= 9 ? typeof(int) : typeof(long)) : typeof(double);
                    case 'F': return typeof(double);
                    case 'L': return typeof(bool);
                    case 'D': return typeof(DateTime);
                    default: return typeof(string);
                }
            }
        }
    }

    public class DbaseFileHeader
    {
        private readonly List<DbaseFieldDescriptor> _fields = new List<DbaseFieldDescriptor>();

        public DbaseFieldDescriptor[] Fields => _fields.ToArray();
        public int NumFields => _fields.Count;
        public int NumRecords { get; set; }
        public System.Text.Encoding Encoding { get; set; } = System.Text.Encoding.UTF8;

        public void AddColumn(string fieldName, char fieldType, int fieldLength, int decimalCount) =>
            _fields.Add(new DbaseFieldDescriptor { Name = fieldName, DbaseType = char.ToUpperInvariant(fieldType), Length = fieldLength, DecimalCount = decimalCount });

        public int FindField(string name) => _fields.FindIndex(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Reads a shapefile record by record; GetValue(0) is the geometry, GetValue(i + 1) the i-th dBase field.</summary>
    public class ShapefileDataReader : IDisposable
    {
        private readonly ShapefileReader _reader;

        public ShapefileDataReader(string filename, GeometryFactory geometryFactory)
        {
            _reader = Shapefile.OpenRead(ShpPath(filename), new ShapefileReaderOptions { Factory = geometryFactory });
            DbaseHeader = new DbaseFileHeader { NumRecords = _reader.RecordCount, Encoding = _reader.Encoding };
            for (var i = 0; i < _reader.Fields.Count; i++)
            {
                var field = _reader.Fields[i];
                DbaseHeader.AddColumn(field.Name, (char)field.FieldType, field.Length, field.NumericScale);
            }
        }

        public DbaseFileHeader DbaseHeader { get; }
        /// <summary>A one-part polygon or line shape comes out as a single Polygon or LineString, not as a multi geometry.</summary>
        public Geometry Geometry =>
            (_reader.Geometry is MultiPolygon || _reader.Geometry is MultiLineString) && _reader.Geometry.NumGeometries == 1 ? _reader.Geometry.GetGeometryN(0) : _reader.Geometry;
        public int FieldCount => DbaseHeader.NumFields + 1;

        public bool Read() => _reader.Read();
        public string GetName(int i) => i == 0 ? "Geometry" : DbaseHeader.Fields[i - 1].Name;
        public object GetValue(int i) => i == 0 ? (object)Geometry : _reader.Fields[i - 1].Value;

        public IAttributesTable GetAttributes() => _reader.Fields.ToAttributesTable();

        public void Close() => _reader.Dispose();
        public void Dispose() => _reader.Dispose();

        internal static string ShpPath(string fileName) =>
            string.Equals(Path.GetExtension(fileName), ".shp", StringComparison.OrdinalIgnoreCase) ? fileName : fileName + ".shp";
    }

    /// <summary>Writes features to a shapefile (.shp, .shx, .dbf) with the fields of Header.</summary>
    public class ShapefileDataWriter
    {
        private readonly string _fileName;

        public ShapefileDataWriter(string fileName) : this(fileName, new GeometryFactory()) { }

        public ShapefileDataWriter(string fileName, GeometryFactory geometryFactory)
        {
            _fileName = fileName;
            Factory = geometryFactory;
        }

        public GeometryFactory Factory { get; }
        public DbaseFileHeader Header { get; set; }

        public void Write(IEnumerable<IFeature> featureCollection)
        {
            var features = featureCollection.ToList();
            if (features.Count == 0) throw new ArgumentException("No features to write.", nameof(featureCollection));
            var options = new ShapefileWriterOptions(Shapefile.GetShapeType(features[0].Geometry));
            foreach (var field in (Header ?? GetHeader(features[0], features.Count)).Fields)
            {
                switch (field.DbaseType)
                {
                    case 'L': options.AddLogicalField(field.Name); break;
                    case 'D': options.AddDateField(field.Name); break;
                    case 'F': options.AddFloatField(field.Name); break;
                    case 'N':
                        if (field.DecimalCount > 0) options.AddNumericDoubleField(field.Name);
                        else if (field.Length <= 9) options.AddNumericInt32Field(field.Name);
                        else options.AddNumericInt64Field(field.Name);
                        break;
                    default: options.AddCharacterField(field.Name, Math.Max(1, Math.Min(254, field.Length))); break;
                }
            }
            using (var writer = Shapefile.OpenWrite(ShapefileDataReader.ShpPath(_fileName), options))
                writer.Write(features);
        }

        /// <summary>One dBase field per attribute of the feature, typed by the attribute's value.</summary>
        public static DbaseFileHeader GetHeader(IFeature feature, int count)
        {
            var header = new DbaseFileHeader { NumRecords = count };
            var attributes = feature.Attributes;
            if (attributes == null) return header;
            foreach (var name in attributes.GetNames())
            {
                var value = attributes[name];
                var type = value?.GetType() ?? attributes.GetType(name) ?? typeof(string);
                if (type == typeof(bool)) header.AddColumn(name, 'L', 1, 0);
                else if (type == typeof(DateTime)) header.AddColumn(name, 'D', 8, 0);
                else if (type == typeof(int) || type == typeof(short) || type == typeof(byte)) header.AddColumn(name, 'N', 9, 0);
                else if (type == typeof(long)) header.AddColumn(name, 'N', 18, 0);
                else if (type == typeof(double) || type == typeof(float) || type == typeof(decimal)) header.AddColumn(name, 'N', 18, 8);
                else header.AddColumn(name, 'C', 254, 0);
            }
            return header;
        }
    }
}
