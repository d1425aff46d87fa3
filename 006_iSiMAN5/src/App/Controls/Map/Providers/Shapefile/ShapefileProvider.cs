/*
 * Serves the records of an ESRI shapefile (.shp with its .dbf) as map features. The file is read
 * once in the constructor with the NetTopologySuite.IO.Esri.Shapefile package: every record with a
 * non-empty geometry becomes a feature carrying the dBase fields as attributes, and the layer
 * extent is the join of their bounds. Coordinates are taken as stored in the file.
 */
using Mapsui.Geometries;
using Mapsui.Providers;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EsriShapefile = NetTopologySuite.IO.Esri.Shapefile;

namespace iSiMAN5.App.Controls.Map.Providers.Shapefile
{
    internal class ShapefileProvider : IProvider
    {
        private readonly List<IFeature> _features = new List<IFeature>();
        private readonly List<string> _columns;
        private readonly BoundingBox _extent;

        /// <param name="fileBasedIndex">Not used: the features are indexed in memory.</param>
        public ShapefileProvider(string filename, bool fileBasedIndex)
        {
            using (var reader = EsriShapefile.OpenRead(filename))
            {
                ShapeType = (ShapeType)(int)reader.ShapeType;
                _columns = reader.Fields.Select(x => x.Name).ToList();
                while (reader.Read())
                {
                    if (reader.Geometry == null || reader.Geometry.IsEmpty)
                        continue;

                    var feature = new Feature { Geometry = Geometry.GeomFromText(reader.Geometry.AsText()) };
                    foreach (var field in reader.Fields)
                        feature[field.Name] = field.Value;

                    _extent = _extent == null ? feature.Geometry.BoundingBox : _extent.Join(feature.Geometry.BoundingBox);
                    _features.Add(feature);
                }
            }
        }

        public ShapeType ShapeType { get; }

        public string CRS { get; set; }

        public BoundingBox GetExtents() => _extent;

        public IEnumerable<IFeature> GetFeaturesInView(BoundingBox box, double resolution) =>
            _features.Where(x => x.Geometry.BoundingBox.Intersects(box)).ToList();

        /// <summary>
        /// One row per dBase field, its name in the ColumnName column.
        /// </summary>
        public DataTable GetSchemaTable()
        {
            var table = new DataTable();
            table.Columns.Add("ColumnName", typeof(string));
            foreach (var column in _columns)
                table.Rows.Add(column);
            return table;
        }

        /// <summary>
        /// Each distinct value of the field once, in file order; null values become an empty entry.
        /// </summary>
        public List<string> GetUniqueFieldValues(string field) =>
            _features.Select(x => x[field]?.ToString() ?? "").Distinct().ToList();
    }
}
