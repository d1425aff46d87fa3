using System;
using System.IO;
using System.Linq;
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
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            void Name(string n) => w.Write(n.PadRight(8).ToCharArray());
            void Int(string n, int v) { Name(n); w.Write(v); w.Write(0); }
            void Dbl(string n, double v) { Name(n); w.Write(v); }
            void Str(string n, string v) { Name(n); Name(v); }
            Int("NUM_OREC", 11); Int("NUM_SREC", 11); Int("NUM_FILE", 1); Str("GS_TYPE", "SECONDS"); Str("VERSION", "NTv2.0");
            Str("SYSTEM_F", "A"); Str("SYSTEM_T", "B"); Dbl("MAJOR_F", 0); Dbl("MINOR_F", 0); Dbl("MAJOR_T", 0); Dbl("MINOR_T", 0);
            Str("SUB_NAME", "G"); Str("PARENT", "NONE"); Str("CREATED", ""); Str("UPDATED", "");
            Dbl("S_LAT", 180000); Dbl("N_LAT", 183600); Dbl("E_LONG", -39600); Dbl("W_LONG", -36000);
            Dbl("LAT_INC", 3600); Dbl("LONG_INC", 3600); Int("GS_COUNT", 4);
            foreach (var lat in new[] { 0f, 3.6f, 7.2f, 10.8f })
            {
                w.Write(lat); w.Write(-7.2f); w.Write(0f); w.Write(0f);
            }
            ms.Position = 0;
            return ms;
        }

        [Fact]
        public void Grid_shift_interpolates_between_nodes_and_inverts()
        {
            var grid = GridFile.Open(GridStream(), false);
            var factory = new CoordinateTransformationFactory();
            var wgs = GeographicCoordinateSystem.WGS84;

            var forward = factory.CreateFromCoordinateSystems(wgs, wgs, grid, false).MathTransform.Transform(new[] { 10.75, 50.5 });
            Assert.Equal(10.752, forward[0], 8);
            Assert.Equal(50.5 + 4.5 / 3600, forward[1], 8);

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
                var provider = (Mapsui.Providers.IProvider)Activator.CreateInstance(type, path);
                var extent = provider.GetExtents();
                Assert.Equal(new[] { 0.0, 0, 10, 5 }, new[] { extent.MinX, extent.MinY, extent.MaxX, extent.MaxY });
                var features = provider.GetFeaturesInView(extent, 1).ToList();
                Assert.Equal(2, features.Count);
                Assert.Equal(2, features.Select(x => x.Geometry).OfType<Mapsui.Geometries.LineString>().Single().Vertices.Count);
                Assert.Equal(new object[] { "", "Oak" }, features.Select(x => x["Text"]).OrderBy(x => x));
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
            File.WriteAllText(path, @"{""type"":""FeatureCollection"",""features"":[
{""type"":""Feature"",""properties"":{""name"":""Bed""},""geometry"":{""type"":""Polygon"",""coordinates"":[[[0,0],[4,0],[4,3],[0,0]]]}},
{""type"":""Feature"",""properties"":{""name"":""Path"",""extra"":1},""geometry"":{""type"":""LineString"",""coordinates"":[[5,5],[6,7]]}}]}");
            try
            {
                var type = typeof(GridFile).Assembly.GetType("iSiMAN5.App.Controls.Map.Providers.Geojson.GeojsonProvider");
                var provider = (Mapsui.Providers.IProvider)Activator.CreateInstance(type, path);
                var extent = provider.GetExtents();
                Assert.Equal(new[] { 0.0, 0, 6, 7 }, new[] { extent.MinX, extent.MinY, extent.MaxX, extent.MaxY });
                var features = provider.GetFeaturesInView(extent, 1).OrderBy(x => x["name"]).ToList();
                Assert.Equal(new object[] { "Bed", "Path" }, features.Select(x => x["name"]));
                Assert.IsType<Mapsui.Geometries.Polygon>(features[0].Geometry);
                Assert.Null(features[1]["extra"]);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
