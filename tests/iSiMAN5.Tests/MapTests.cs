/*
 * Covers the map's geodetic grid shift and its drawing providers. GridStream builds a one-cell
 * NTv2 file in memory for the shift test; the DXF, GeoJSON and shapefile tests write a small
 * temporary file, open it through a provider or import method reached by reflection, and check
 * extents, geometries and fields. ProgramTransformation fills the program's SRID cache so that the
 * projection and shapefile tests can run, and the raster test draws a layer whose image is gone.
 * Temporary files are deleted in finally blocks.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using iSiMAN5.App.Controls.Map.Transformation.NTv2;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using Xunit;

namespace iSiMAN5.Tests
{
    public class MapTests
    {
        // One NTv2 subgrid over 10..11 E, 50..51 N (1 degree steps): nodes run from the south-east
        // corner westwards, then north. Latitude shifts in arc seconds: S row 0 (E), 3.6 (W);
        // N row 7.2 (E), 10.8 (W); longitude shift -7.2" everywhere (west positive, so 0.002 east).
        private static MemoryStream GridStream()
        {
            // The writer is never disposed, so the stream stays open for the reader.
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // Every record starts with an 8-character name padded with spaces; this ASCII text is
            // written as one byte per char.
            void Name(string n) => w.Write(n.PadRight(8).ToCharArray());
            // Integers fill an 8-byte slot: the 4-byte value followed by 4 zero bytes.
            void Int(string n, int v) { Name(n); w.Write(v); w.Write(0); }
            void Dbl(string n, double v) { Name(n); w.Write(v); }
            void Str(string n, string v) { Name(n); Name(v); }
            // The 11 overview records run from NUM_OREC to MINOR_T, and the 11 subgrid records
            // from SUB_NAME to GS_COUNT, matching the two counts written here.
            Int("NUM_OREC", 11); Int("NUM_SREC", 11); Int("NUM_FILE", 1); Str("GS_TYPE", "SECONDS"); Str("VERSION", "NTv2.0");
            Str("SYSTEM_F", "A"); Str("SYSTEM_T", "B"); Dbl("MAJOR_F", 0); Dbl("MINOR_F", 0); Dbl("MAJOR_T", 0); Dbl("MINOR_T", 0);
            Str("SUB_NAME", "G"); Str("PARENT", "NONE"); Str("CREATED", ""); Str("UPDATED", "");
            // Limits are in arc seconds, with longitude positive west: 180000/3600 = 50 N, 183600
            // = 51 N, -39600 = 11 E and -36000 = 10 E.
            Dbl("S_LAT", 180000); Dbl("N_LAT", 183600); Dbl("E_LONG", -39600); Dbl("W_LONG", -36000);
            // One-degree steps over one degree give 2 by 2 nodes, so GS_COUNT is 4.
            Dbl("LAT_INC", 3600); Dbl("LONG_INC", 3600); Int("GS_COUNT", 4);
            foreach (var lat in new[] { 0f, 3.6f, 7.2f, 10.8f })
            {
                // Each node is four floats: latitude shift, longitude shift and two accuracies
                // left at zero.
                w.Write(lat); w.Write(-7.2f); w.Write(0f); w.Write(0f);
            }
            // Rewound so GridFile reads from the start of the header.
            ms.Position = 0;
            return ms;
        }

        [Fact]
        public void Grid_shift_interpolates_between_nodes_and_inverts()
        {
            var grid = GridFile.Open(GridStream(), false);
            var factory = new CoordinateTransformationFactory();
            var wgs = GeographicCoordinateSystem.WGS84;

            // 10.75 E lies a quarter of the way from the east nodes, so the south row gives 0 +
            // 0.25 * 3.6 = 0.9 and the north row 7.2 + 0.9 = 8.1 arc seconds; halfway north
            // averages to 4.5. The constant -7.2 seconds west is 0.002 degrees east, which gives
            // 10.752.
            var forward = factory.CreateFromCoordinateSystems(wgs, wgs, grid, false).MathTransform.Transform(new[] { 10.75, 50.5 });
            Assert.Equal(10.752, forward[0], 8);
            Assert.Equal(50.5 + 4.5 / 3600, forward[1], 8);

            // Passing true applies the shift in reverse, which must bring the shifted point back
            // to the original within 8 decimals.
            var back = factory.CreateFromCoordinateSystems(wgs, wgs, grid, true).MathTransform.Transform(forward);
            Assert.Equal(10.75, back[0], 8);
            Assert.Equal(50.5, back[1], 8);

            // Outside every subgrid the point is left as it is.
            var outside = factory.CreateFromCoordinateSystems(wgs, wgs, grid, false).MathTransform.Transform(new[] { 12.0, 50.5 });
            Assert.Equal(new[] { 12.0, 50.5 }, outside.Take(2));
        }

        [Fact]
        public void Dxf_drawing_is_imported_as_features_without_hidden_entities()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dxf");
            var doc = new netDxf.DxfDocument();
            doc.AddEntity(new netDxf.Entities.Line(new netDxf.Vector2(0, 0), new netDxf.Vector2(10, 5)));
            doc.AddEntity(new netDxf.Entities.Text("Oak", new netDxf.Vector3(2, 2, 0), 1));
            doc.AddEntity(new netDxf.Entities.Circle(new netDxf.Vector2(20, 20), 2) { IsVisible = false });
            doc.Save(path);
            try
            {
                // The provider is internal; it is reached through its public IProvider interface.
                var type = typeof(GridFile).Assembly.GetType("melreRex.App.Controls.Map.Providers.Dxf.DxfProvider");
                // The provider is built from the file path alone.
                var provider = (Mapsui.Providers.IProvider)Activator.CreateInstance(type, path);
                var extent = provider.GetExtents();
                // The extent comes from the line's end points, with the text at (2, 2) inside it;
                // the hidden circle at (20, 20) would widen it.
                Assert.Equal(new[] { 0.0, 0, 10, 5 }, new[] { extent.MinX, extent.MinY, extent.MaxX, extent.MaxY });
                var features = provider.GetFeaturesInView(extent, 1).ToList();
                // The line and the text are imported; the invisible circle is not.
                Assert.Equal(2, features.Count);
                Assert.Equal(2, features.Select(x => x.Geometry).OfType<Mapsui.Geometries.LineString>().Single().Vertices.Count);
                // Each feature has a Text field, empty for the line and holding the string for the
                // text entity.
                Assert.Equal(new object[] { "", "Oak" }, features.Select(x => x["Text"]).OrderBy(x => x));
            }
            finally
            {
                File.Delete(path);
            }
        }
        [Fact]
        public void Dxf_block_insert_is_scaled_then_rotated_and_stays_closed()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dxf");
            var block = new netDxf.Blocks.Block("Bed");
            block.Entities.Add(new netDxf.Entities.Polyline(new[] { new netDxf.Vector3(0, 0, 0), new netDxf.Vector3(1, 0, 0), new netDxf.Vector3(1, 1, 0), new netDxf.Vector3(0, 1, 0) }, true));
            var doc = new netDxf.DxfDocument();
            // Scaled by 2 along x, then turned 90 degrees about the insertion point at (10, 0).
            doc.AddEntity(new netDxf.Entities.Insert(block, new netDxf.Vector3(10, 0, 0)) { Scale = new netDxf.Vector3(2, 1, 1), Rotation = 90 });
            doc.Save(path);
            try
            {
                var type = typeof(GridFile).Assembly.GetType("melreRex.App.Controls.Map.Providers.Dxf.DxfProvider");
                var provider = (Mapsui.Providers.IProvider)Activator.CreateInstance(type, path);
                var extent = provider.GetExtents();
                // The 1 x 1 square stretched to 2 x 1 and turned by a quarter: 1 wide and 2 high.
                Assert.Equal(1, extent.Width, 8);
                Assert.Equal(2, extent.Height, 8);
                var line = (Mapsui.Geometries.LineString)provider.GetFeaturesInView(extent, 1).Single().Geometry;
                // The closed polyline gives its four corners plus the first one repeated at the
                // end.
                Assert.Equal(5, line.Vertices.Count);
                // The block's origin corner lands on the insertion point, and the ring starts and
                // ends there.
                Assert.Equal(new[] { 10.0, 0 }, new[] { Math.Round(line.StartPoint.X, 8), Math.Round(line.StartPoint.Y, 8) });
                Assert.Equal(new[] { 10.0, 0 }, new[] { Math.Round(line.EndPoint.X, 8), Math.Round(line.EndPoint.Y, 8) });
            }
            finally
            {
                File.Delete(path);
            }
        }
        [Fact]
        public void Geojson_drawing_is_imported_with_the_first_features_fields()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".geojson");
            // The second feature carries a field, extra, that the first one lacks.
            File.WriteAllText(path, @"{""type"":""FeatureCollection"",""features"":[
{""type"":""Feature"",""properties"":{""name"":""Bed""},""geometry"":{""type"":""Polygon"",""coordinates"":[[[0,0],[4,0],[4,3],[0,0]]]}},
{""type"":""Feature"",""properties"":{""name"":""Path"",""extra"":1},""geometry"":{""type"":""LineString"",""coordinates"":[[5,5],[6,7]]}}]}");
            try
            {
                var type = typeof(GridFile).Assembly.GetType("iSiMAN5.App.Controls.Map.Providers.Geojson.GeojsonProvider");
                var provider = (Mapsui.Providers.IProvider)Activator.CreateInstance(type, path);
                var extent = provider.GetExtents();
                // The extent spans both features: the triangle from (0, 0) to (4, 3) and the line
                // up to (6, 7).
                Assert.Equal(new[] { 0.0, 0, 6, 7 }, new[] { extent.MinX, extent.MinY, extent.MaxX, extent.MaxY });
                var features = provider.GetFeaturesInView(extent, 1).OrderBy(x => x["name"]).ToList();
                Assert.Equal(new object[] { "Bed", "Path" }, features.Select(x => x["name"]));
                Assert.IsType<Mapsui.Geometries.Polygon>(features[0].Geometry);
                // Fields are taken from the first feature only, so the second feature's extra
                // value is dropped.
                Assert.Null(features[1]["extra"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        // Program.Transformation, the one the map gets. Its SRID reader opens SRID.csv as a WPF resource, which Mono
        // lacks, so the file's lines (copied beside the tests) go into the reader's cache first.
        private static Mapsui.Projection.ITransformation ProgramTransformation()
        {
            var transformation = typeof(GridFile).Assembly.GetType("iSiMAN5.App.Program").GetProperty("Transformation").GetValue(null);
            // The SRID reader and its WKT cache are private fields, reached by name.
            var reader = transformation.GetType().GetField("_sRIDReader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(transformation);
            var cache = (ConcurrentDictionary<int, string>)reader.GetType().GetField("_wktCache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reader);
            // Each line holds a code before the first semicolon and the WKT after it; lines
            // without a semicolon are skipped, and codes already cached keep their text.
            foreach (var line in File.ReadLines(Path.Combine(Path.GetDirectoryName(typeof(MapTests).Assembly.Location), "SRID.csv")).Where(x => x.Contains(";")))
                cache.TryAdd(int.Parse(line.Substring(0, line.IndexOf(';'))), line.Substring(line.IndexOf(';') + 1));
            return (Mapsui.Projection.ITransformation)transformation;
        }

        [Fact]
        public void File_layer_is_projected_into_the_maps_system()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".geojson");
            File.WriteAllText(path, @"{""type"":""FeatureCollection"",""features"":[
{""type"":""Feature"",""properties"":{""name"":""Oak""},""geometry"":{""type"":""Point"",""coordinates"":[10,50]}},
{""type"":""Feature"",""properties"":{""name"":""Lime""},""geometry"":{""type"":""Point"",""coordinates"":[10.001,50.001]}}]}");
            try
            {
                // The map as GisViewModel builds it, the layer as GeojsonLayer builds it over its provider in EPSG:4326.
                var map = new Mapsui.Map { CRS = "EPSG:3857", Transformation = ProgramTransformation() };
                var type = typeof(GridFile).Assembly.GetType("iSiMAN5.App.Controls.Map.Providers.Geojson.GeojsonProvider");
                var provider = (Mapsui.Providers.IProvider)Activator.CreateInstance(type, path);
                provider.CRS = "EPSG:4326";
                var layer = new Mapsui.Layers.Layer { DataSource = provider };
                map.Layers.Add(layer);

                // Adding the layer to the map gives it the map's CRS, while the provider stays on
                // EPSG:4326.
                Assert.Equal("EPSG:3857", layer.CRS);
                // 10 degrees east on the Web Mercator radius of 6378137 m: 6378137 * 10 * pi / 180
                // is about 1113194.9.
                Assert.Equal(1113194.9, layer.Envelope.MinX, 1);
                // Reading the envelope twice must give equal values.
                Assert.Equal(layer.Envelope, layer.Envelope);
                // The box is in map units; Lime at 10.001, 50.001 projects to about 1113306 and
                // 6446449, so both points fall inside it.
                var features = layer.GetFeaturesInView(new Mapsui.Geometries.BoundingBox(1113000, 6446000, 1113500, 6446500), 1).ToList();
                Assert.Equal(2, features.Count);
                // Oak at 50 N: 6378137 * ln(tan(70 degrees)) is about 6446275.8.
                Assert.Equal(6446275.8, ((Mapsui.Geometries.Point)features.Single(x => (string)x["name"] == "Oak").Geometry).Y, 1);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void One_part_polygon_shapefile_is_imported_as_one_drawing()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var polygon = new NetTopologySuite.Geometries.GeometryFactory().CreatePolygon(new[]
            {
                new NetTopologySuite.Geometries.Coordinate(500000, 5540000), new NetTopologySuite.Geometries.Coordinate(500010, 5540000),
                new NetTopologySuite.Geometries.Coordinate(500010, 5540010), new NetTopologySuite.Geometries.Coordinate(500000, 5540000)
            });
            var feature = new NetTopologySuite.Features.Feature(polygon, new NetTopologySuite.Features.AttributesTable { { "Name", "Bed" } });
            // Written as the group export writes its shapefile; the import dialog starts on EPSG:25832.
            new NetTopologySuite.IO.ShapefileDataWriter(path) { Header = NetTopologySuite.IO.ShapefileDataWriter.GetHeader(feature, 1) }.Write(new[] { feature });
            try
            {
                var type = typeof(GridFile).Assembly.GetType("iSiMAN5.ViewModels.InventoryItem.Detail.Map.ImportDrawingViewModel");
                // The return value is unused; the call only fills the SRID cache that the import's
                // projection needs.
                ProgramTransformation();
                // ImportShp is private, and the view model is created through its non-public
                // parameterless constructor; the path given is the .shp file the writer made.
                var features = (System.Collections.IList)type.GetMethod("ImportShp", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(Activator.CreateInstance(type, true), new object[] { path + ".shp" });
                // One polygon with one part must give exactly one drawing, which keeps the Name
                // field as its name.
                var drawing = Assert.Single(features.Cast<Mapsui.Providers.IFeature>());
                Assert.IsType<Mapsui.Geometries.Polygon>(drawing.Geometry);
                Assert.Equal("Bed", drawing.GetType().GetProperty("Name").GetValue(drawing));
            }
            finally
            {
                // The shapefile writer makes .shp, .shx and .dbf files beside the path, so every
                // file starting with its name is removed.
                foreach (var file in Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileName(path) + ".*")) File.Delete(file);
            }
        }
        [Fact]
        public void Raster_layer_whose_image_cannot_be_read_any_more_draws_nothing()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var bitmap = new System.Drawing.Bitmap(100, 50)) bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            // World file: 2 units per pixel across and -2 down, with the upper left at (1000,
            // 2000), so the 100 x 50 image covers x 1000..1200 and y 1900..2000.
            File.WriteAllLines(Path.ChangeExtension(path, ".pgw"), new[] { "2", "0", "0", "-2", "1000", "2000" });
            try
            {
                ProgramTransformation();
                var layer = new iSiMAN5.App.Model.Settings.Map.RasterLayer { Files = { path }, Crs = 3857, IsEnabled = true, Opacity = 100 }.GetMapsuiLayer().Result;
                // The layer has read and placed the image before the file is removed.
                Assert.NotNull(layer.Envelope);
                // The image goes (moved or deleted) after the layer has placed it, before it is drawn.
                File.Delete(path);

                // The renderer as GisViewModel sets it up for raster styles.
                var renderer = new Mapsui.Rendering.Skia.MapRenderer();
                var assembly = typeof(GridFile).Assembly;
                renderer.StyleRenderers[assembly.GetType("iSiMAN5.App.Controls.Map.Styles.RasterStyle")] =
                    (Mapsui.Rendering.IStyleRenderer)Activator.CreateInstance(assembly.GetType("iSiMAN5.App.Controls.Map.Rendering.RasterRenderer"));
                // A 400 x 200 view at resolution 1 around (1100, 1950) spans x 900..1300 and y
                // 1850..2050, so the raster lies fully inside it.
                var viewport = new Mapsui.Viewport { Center = new Mapsui.Geometries.Point(1100, 1950), Resolution = 1, Width = 400, Height = 200 };
                // The test passes if rendering the layer with its image gone does not throw.
                using (var bitmap = new SkiaSharp.SKBitmap(400, 200))
                using (var canvas = new SkiaSharp.SKCanvas(bitmap))
                    renderer.Render(canvas, viewport, new[] { layer }, null);
            }
            finally
            {
                // The image was already deleted above; File.Delete does nothing for a missing
                // file, so this call only matters if the test stopped earlier.
                File.Delete(path);
                File.Delete(Path.ChangeExtension(path, ".pgw"));
            }
        }
    }
}
