// Stand-in for package BruTile (BruTile.Wmts): reads a WMTS capabilities document into one HTTP tile
// source per layer, tile matrix set and format, with the tile URLs from ResourceURL templates or KVP GetTile.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BruTile.Web;

namespace BruTile.Wmts
{
    public enum BoundingBoxAxisOrderInterpretation { Natural, Geographic, CRS }

    /// <summary>An "urn:ogc:def:crs:EPSG::3857" or "EPSG:3857" style identifier.</summary>
    public class CrsIdentifier
    {
        public CrsIdentifier(string authority, string version, string identifier)
        {
            Authority = authority; Version = version; Identifier = identifier;
        }

        public string Authority { get; }
        public string Version { get; }
        public string Identifier { get; }

        public static CrsIdentifier Parse(string text)
        {
            var parts = (text ?? "").Split(':');
            if (parts.Length >= 7 && parts[0].Equals("urn", StringComparison.OrdinalIgnoreCase))
                return new CrsIdentifier(parts[4], parts[5], parts[6]);
            if (parts.Length == 2) return new CrsIdentifier(parts[0], "", parts[1]);
            return new CrsIdentifier("", "", text ?? "");
        }

        public override string ToString() => Authority + ":" + Identifier;
    }

    public class WmtsTileSchema : TileSchema
    {
        private readonly Dictionary<int, (double x, double y)> _origins = new Dictionary<int, (double, double)>();
        internal readonly Dictionary<int, string> MatrixIds = new Dictionary<int, string>();

        public string Identifier { get; set; }
        public string Title { get; set; }
        public string Abstract { get; set; }
        public string Layer { get; set; }
        public string Style { get; set; }
        public string TileMatrixSet { get; set; }
        public CrsIdentifier SupportedSRS { get; set; }

        internal void SetOrigin(int level, double x, double y) => _origins[level] = (x, y);
        public override double GetOriginX(int level) => _origins.TryGetValue(level, out var o) ? o.x : OriginX;
        public override double GetOriginY(int level) => _origins.TryGetValue(level, out var o) ? o.y : OriginY;
    }

    internal class WmtsRequest : IRequest
    {
        private readonly string _template;
        private readonly WmtsTileSchema _schema;

        public WmtsRequest(string template, WmtsTileSchema schema) { _template = template; _schema = schema; }

        public Uri GetUri(TileInfo info) => new Uri(_template
            .Replace("{TileMatrixSet}", _schema.TileMatrixSet)
            .Replace("{TileMatrix}", _schema.MatrixIds.TryGetValue(info.Index.Level, out var id) ? id : info.Index.Level.ToString(CultureInfo.InvariantCulture))
            .Replace("{TileRow}", info.Index.Row.ToString(CultureInfo.InvariantCulture))
            .Replace("{TileCol}", info.Index.Col.ToString(CultureInfo.InvariantCulture))
            .Replace("{Style}", _schema.Style ?? "")
            .Replace("{Layer}", _schema.Layer ?? ""));
    }

    public static class WmtsParser
    {
        private const double MetersPerPixel = 0.00028; // the WMTS standard pixel size

        public static IEnumerable<HttpTileSource> Parse(Stream source,
            BoundingBoxAxisOrderInterpretation bboxAxisOrder = BoundingBoxAxisOrderInterpretation.Natural)
        {
            var root = XDocument.Load(source).Root;
            var contents = Child(root, "Contents");
            var result = new List<HttpTileSource>();
            if (contents == null) return result;

            var kvpUrl = Children(Child(root, "OperationsMetadata"), "Operation")
                .FirstOrDefault(o => (string)o.Attribute("name") == "GetTile")?
                .Descendants().FirstOrDefault(d => d.Name.LocalName == "Get")?
                .Attributes().FirstOrDefault(a => a.Name.LocalName == "href")?.Value;
            var matrixSets = Children(contents, "TileMatrixSet").ToDictionary(s => Child(s, "Identifier")?.Value.Trim() ?? "");

            foreach (var layer in Children(contents, "Layer"))
            {
                var id = Child(layer, "Identifier")?.Value.Trim();
                var title = Child(layer, "Title")?.Value.Trim() ?? id;
                var style = Children(layer, "Style").Select(s => Child(s, "Identifier")?.Value.Trim()).FirstOrDefault() ?? "default";
                var formats = Children(layer, "Format").Select(f => f.Value.Trim()).ToList();
                var resources = Children(layer, "ResourceURL").Where(r => (string)r.Attribute("resourceType") == "tile").ToList();
                foreach (var link in Children(layer, "TileMatrixSetLink"))
                {
                    var setId = Child(link, "TileMatrixSet")?.Value.Trim();
                    if (setId == null || !matrixSets.TryGetValue(setId, out var set)) continue;
                    foreach (var format in formats)
                    {
                        var schema = CreateSchema(set, bboxAxisOrder);
                        schema.Identifier = id; schema.Title = title; schema.Layer = id; schema.Style = style; schema.Format = format;
                        schema.Name = title; schema.TileMatrixSet = setId;
                        var template = resources.FirstOrDefault(r => (string)r.Attribute("format") == format)?.Attribute("template")?.Value;
                        if (template == null && kvpUrl != null)
                            template = kvpUrl + (kvpUrl.Contains("?") ? (kvpUrl.EndsWith("?") || kvpUrl.EndsWith("&") ? "" : "&") : "?") +
                                       "SERVICE=WMTS&REQUEST=GetTile&VERSION=1.0.0&LAYER={Layer}&STYLE={Style}&TILEMATRIXSET={TileMatrixSet}" +
                                       "&TILEMATRIX={TileMatrix}&TILEROW={TileRow}&TILECOL={TileCol}&FORMAT=" + Uri.EscapeDataString(format);
                        if (template == null) continue;
                        result.Add(new HttpTileSource(schema, new WmtsRequest(template, schema), title));
                    }
                }
            }
            return result;
        }

        private static WmtsTileSchema CreateSchema(XElement set, BoundingBoxAxisOrderInterpretation axisOrder)
        {
            var crs = CrsIdentifier.Parse(Child(set, "SupportedCRS")?.Value.Trim());
            var schema = new WmtsTileSchema { SupportedSRS = crs, Srs = crs.ToString(), YAxis = YAxis.OSM };
            var geographic = axisOrder == BoundingBoxAxisOrderInterpretation.Geographic ||
                             (axisOrder == BoundingBoxAxisOrderInterpretation.CRS && crs.Identifier == "4326");
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            var level = 0;
            foreach (var matrix in Children(set, "TileMatrix"))
            {
                var scale = Number(Child(matrix, "ScaleDenominator")?.Value);
                var corner = (Child(matrix, "TopLeftCorner")?.Value ?? "0 0").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
                double left = geographic ? corner[1] : corner[0], top = geographic ? corner[0] : corner[1];
                var tileWidth = (int)Number(Child(matrix, "TileWidth")?.Value ?? "256");
                var tileHeight = (int)Number(Child(matrix, "TileHeight")?.Value ?? "256");
                var matrixWidth = (int)Number(Child(matrix, "MatrixWidth")?.Value ?? "1");
                var matrixHeight = (int)Number(Child(matrix, "MatrixHeight")?.Value ?? "1");
                // Units per pixel is the scale denominator times the pixel size, with no
                // meters-per-unit factor, so a set in degrees such as EPSG:4326 gets resolutions
                // in metres; BruTile's parser divides by the meters per unit of the CRS.
                var unitsPerPixel = scale * MetersPerPixel;
                schema.Resolutions[level] = new Resolution(level, unitsPerPixel, tileWidth, tileHeight, left, top, matrixWidth, matrixHeight, scale);
                schema.MatrixIds[level] = Child(matrix, "Identifier")?.Value.Trim();
                schema.SetOrigin(level, left, top);
                minX = Math.Min(minX, left); maxY = Math.Max(maxY, top);
                maxX = Math.Max(maxX, left + matrixWidth * tileWidth * unitsPerPixel);
                minY = Math.Min(minY, top - matrixHeight * tileHeight * unitsPerPixel);
                level++;
            }
            if (level > 0) schema.Extent = new Extent(minX, minY, maxX, maxY);
            return schema;
        }

        private static double Number(string s) => double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        private static XElement Child(XElement e, string name) => e?.Elements().FirstOrDefault(x => x.Name.LocalName == name);
        private static IEnumerable<XElement> Children(XElement e, string name) => e?.Elements().Where(x => x.Name.LocalName == name) ?? Enumerable.Empty<XElement>();
    }
}
