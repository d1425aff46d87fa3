/*
 * Tests the static parsers that turn the page's token-split text into geocoder results, distances,
 * durations, transit vehicles and lat/lng lists. Each parser is given the level its own parts are
 * split at, nested parts use higher levels, and "N/A" marks a part with no value.
 */
using System.Collections.Generic;
using Xunit;

namespace Calvobex.Tests
{
    // The map page returns its results as text split by "<;N:>" tokens, one token per nesting level.
    public class ParserTests
    {
        /// <summary>
        /// For level 2 this gives "&lt;;2:&gt;".
        /// </summary>
        private static string T(int level) => "<;" + level + ":>";

        [Fact]
        public void GeocoderResultsAreReadFromTheTokenText()
        {
            // One address component split at level 3: the second part is read as ShortName and the
            // third as the Types list.
            string component = "Main Street" + T(3) + "Main St" + T(3) + "route";
            // The first part "null" leaves Bounds null, and the second holds the location's lat
            // and lng split at level 3.
            string geometry = "null" + T(2) + "48.1" + T(3) + "11.5" + T(2) + "0" + T(2) + "null";
            // Seven parts at level 1: formatted address second, geometry third, the partial-match
            // flag fourth, place id fifth, "N/A" for postcode localities giving null, and the
            // types as a list split at level 2.
            string first = component + T(1) + "Main Street 1" + T(1) + geometry + T(1) + "false" + T(1)
                + "place-1" + T(1) + "N/A" + T(1) + "street_address" + T(2) + "route";
            string second = "N/A" + T(1) + "N/A" + T(1) + "N/A" + T(1) + "N/A" + T(1) + "place-2" + T(1) + "N/A" + T(1) + "N/A";

            List<Calvobex.GoogleMap.Geocoding.Results.GeocoderResult> results = GeocoderResultParser.ParseResults(0, first + T(0) + second);

            Assert.Equal(2, results.Count);
            var r = results[0];
            Assert.Equal("Main Street 1", r.FormattedAddress);
            Assert.Equal("Main St", r.AddressComponentCollection[0].ShortName);
            Assert.Equal(new[] { "route" }, r.AddressComponentCollection[0].Types);
            Assert.Equal(48.1, r.Geometry.Location.Lat);
            Assert.Equal(11.5, r.Geometry.Location.Lng);
            Assert.Null(r.Geometry.Bounds);
            Assert.False(r.PartialMatch);
            Assert.Null(r.PostcodeLocalityCollection);
            Assert.Equal(new[] { "street_address", "route" }, r.TypeCollection);
            Assert.Equal("place-2", results[1].PlaceId);
            Assert.Null(results[1].FormattedAddress);
            Assert.Null(results[1].Geometry);
        }

        [Fact]
        public void MalformedOrMissingPartsGiveNoValue()
        {
            Assert.Null(GeocoderResultParser.ParseResults(0, "N/A"));
            // Two parts at level 1 are too few for a result, so the whole result is null.
            Assert.Null(GeocoderResultParser.ParseResult(1, "only" + T(1) + "two"));
            Assert.Null(LatLngText.ParseLatLng(0, "N/A" + T(0) + "1"));
            // The text holds no level-0 token, and the parser gives null.
            Assert.Null(DistanceParser.ParseDistance(0, "1 km"));
        }

        [Fact]
        public void DirectionsDistanceAndDurationAreRead()
        {
            var distance = DistanceParser.ParseDistance(2, "1.2 km" + T(2) + "1200");
            Assert.Equal("1.2 km", distance.Text);
            Assert.Equal(1200, distance.Value);
            // "N/A" as the text gives a null Text while the number after it is still read.
            var duration = DurationParser.ParseDuration(2, "N/A" + T(2) + "90");
            Assert.Null(duration.Text);
            Assert.Equal(90, duration.Value);
        }

        [Fact]
        public void ATransitVehicleKeepsItsIconAndItsLocalIconApart()
        {
            var vehicle = ParseTransitVehicleHelper.ParseTransitVehicle(1, "Bus" + T(1) + "3" + T(1) + "icon.png" + T(1) + "local.png");

            Assert.Equal("icon.png", vehicle.Icon);
            Assert.Equal("local.png", vehicle.LocalIcon);
        }

        [Fact]
        public void LatLngListsRoundTripThroughTheTokenText()
        {
            var points = new List<Calvobex.GoogleMap.GeoData.LatLng> { new Calvobex.GoogleMap.GeoData.LatLng(1.5, 2.5), new Calvobex.GoogleMap.GeoData.LatLng(-3, 4) };
            var back = LatLngText.ParseLatLngs(0, LatLngText.FormatLatLngs(0, points));
            Assert.Equal(2, back.Count);
            Assert.Equal(-3, back[1].Lat);
            Assert.Equal(2.5, back[0].Lng);
        }
    }
}
