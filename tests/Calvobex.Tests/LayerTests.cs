/*
 * Exercises the WinForms-facing map layer types without a browser page: each object gets a null
 * where the page bridge goes, and text or numbers are fed in as if the page had sent them. One
 * test parses geometry JSON into data features, and one checks that geometries compare by value in
 * a hash set. One routes marker and polygon clicks to events of their layer type, and two check
 * state kept on the layer itself: the z-index floor and the first KML status.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.Events;
using Calvobex.GoogleMap.FeatureLayers;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using Xunit;
using FeatureLayerCollection = Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms.FeatureLayerCollection;
using LatLng = Calvobex.GoogleMap.GeoData.LatLng;
using LineString = Calvobex.GoogleMap.DataLayers.Geometries.LineString;
using MultiPoint = Calvobex.GoogleMap.DataLayers.Geometries.MultiPoint;
using Path = Calvobex.GoogleMap.GeoData.Path;
using Point = Calvobex.GoogleMap.DataLayers.Geometries.Point;

namespace Calvobex.Tests
{
    // Layers and their collections send every change to the map page through a bridge, which needs
    // the browser page (or the hidden constant table); the parts below run without one.
    public class LayerTests
    {
        [Fact]
        public void DataLayerKeepsTheGeometriesThePageReports()
        {
            var dataLayer = new Calvobex.GoogleMap.DataLayers.WindowsForms.DataLayer(new DataLayer(null));
            var added = new List<Calvobex.GoogleMap.DataLayers.DataFeature>();
            dataLayer.DataFeatureAdd += (s, e) => added.Add(e.DataFeature);

            // Type 0 with one lat/lng object gives a Point and type 1 with an array gives a
            // MultiPoint; the third has a string where the coordinates belong, and the count of 2
            // below shows it is dropped, not added.
            dataLayer.ForwardFeatureAdd("{\"type\":0,\"coordinates\":{\"lat\":48.5,\"lng\":11.25}}", "a", "[]");
            dataLayer.ForwardFeatureAdd("{\"type\":1,\"coordinates\":[{\"lat\":1,\"lng\":2},{\"lat\":3,\"lng\":4}]}", "b", "[]");
            dataLayer.ForwardFeatureAdd("{\"type\":0,\"coordinates\":\"broken\"}", "c", "[]");

            Assert.Equal(2, dataLayer.GetDataFeatureCollectionCount());
            Assert.Equal(new Point(48.5, 11.25), Assert.IsType<Point>(added[0].Geometry));
            var multi = Assert.IsType<MultiPoint>(added[1].Geometry);
            Assert.Equal(new Point(3, 4), multi.GetPoints()[1]);
            // The copy compares equal to the original, so equality goes by the points held, not by
            // reference.
            Assert.Equal(multi, multi.CopyToGeometry());
            Assert.Same(added[1], dataLayer.GetDataFeature(1));
            // Index 2 is past the two features kept, and the lookup gives null instead of
            // throwing.
            Assert.Null(dataLayer.GetDataFeature(2));
        }

        [Fact]
        public void GeometriesHoldingEqualPointsAreOneKeyInAHashSet()
        {
            var set = new HashSet<object>
            {
                new MultiPoint(new List<Point> { new Point(1, 2), new Point(3, 4) }),
                new MultiPoint(new List<Point> { new Point(1, 2), new Point(3, 4) }),
                new LineString(new Path(new List<LatLng> { new LatLng(1, 2), new LatLng(3, 4) })),
                new LineString(new Path(new List<LatLng> { new LatLng(1, 2), new LatLng(3, 4) })),
                new Calvobex.GoogleMap.Features.Polygon(new List<Path> { new Path(new List<LatLng> { new LatLng(1, 2) }) }),
                new Calvobex.GoogleMap.Features.Polygon(new List<Path> { new Path(new List<LatLng> { new LatLng(1, 2) }) }),
            };

            // Six entries, two equal ones of each kind, leave three, so Equals and GetHashCode of
            // these types agree on the values held.
            Assert.Equal(3, set.Count);
        }

        [Fact]
        public void ClicksFromThePageReachTheFeatureEventsOfTheirLayerType()
        {
            var layers = new FeatureLayerCollection(null);
            var pinClicks = new List<FeatureMouseClickEventArgs>();
            var polygonClicks = new List<FeatureMouseClickEventArgs>();
            layers.Pin2MouseClick += (s, e) => pinClicks.Add(e);
            layers.PolygonMouseClick += (s, e) => polygonClicks.Add(e);

            // The pixel position 10.7, 20.2 comes out as 10, 20 below, 48.1 is read as the
            // latitude, and the button is passed as the int of the option.
            layers.OnMarkerMouseClick(EFeatureLayerType.Pin2, "trees", 3, 10.7, 20.2, 48.1, 11.5, (int)MouseButtonOption.Right);
            // A ClusterablePin2 click is not raised on Pin2MouseClick, so the single pin event
            // below is the one from the first call.
            layers.OnMarkerMouseClick(EFeatureLayerType.ClusterablePin2, "other", 1, 0, 0, 0, 0, 1);
            layers.OnPolygonMouseClick("areas", 2, 5, 6, 1, 2, (int)MouseButtonOption.Left);

            var pin = Assert.Single(pinClicks);
            Assert.Equal("trees", pin.LayerId);
            Assert.Equal(3, pin.FeatureIndex);
            Assert.Equal(new System.Drawing.Point(10, 20), pin.Position);
            // The button arrives as the int of MouseButtonOption.Right and is reported as
            // RightButton.
            Assert.Equal(MouseButtonOption.RightButton, pin.Button);
            Assert.Equal(48.1, pin.Location.Lat);
            var polygon = Assert.Single(polygonClicks);
            Assert.Equal("areas", polygon.LayerId);
            Assert.Equal(2, polygon.FeatureIndex);
        }

        [Fact]
        public void ANegativeZIndexIsStoredAsZeroAndTheNextValueIsKept()
        {
            var layer = new IconLayer(null, "trees");

            // A negative value is stored as 0 instead of being rejected, and a later valid value
            // replaces it.
            layer.ZIndex = -3;
            Assert.Equal(0, layer.ZIndex);
            layer.ZIndex = 5;
            Assert.Equal(5, layer.ZIndex);
        }

        [Fact]
        public void AKmlLayerAddedWithOptionsHasNoStatusUntilThePageReportsOne()
        {
            var kml = new Calvobex.GoogleMap.Kml.KmlLayer(null, "k", "http://localhost/a.kml", new Calvobex.GoogleMap.Kml.Data.KmlLayerOptions());

            Assert.Equal(Calvobex.GoogleMap.Kml.Data.KmlLayerStatusOption.Unknown, kml.Status);
        }
    }
}
