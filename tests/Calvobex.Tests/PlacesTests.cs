/*
 * Checks that a nearby search limited by bounds validates with prominence ranking and throws with
 * distance ranking, calling Validate again on the same request after RankBy changes.
 */
using System;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.Places;
using Calvobex.GoogleMap.Places.Search.NearbySearch;
using Xunit;

namespace Calvobex.Tests
{
    public class PlacesTests
    {
        [Fact]
        public void ANearbySearchInBoundsTakesTheProminenceRankingAndRefusesTheDistanceRanking()
        {
            var request = new NearbySearchBoundsRequest { Bounds = new LatLngBounds(48, 11, 49, 12), RankBy = RankByOption.Prominence };

            request.Validate();
            request.RankBy = RankByOption.Distance;
            Assert.ThrowsAny<Exception>(() => request.Validate());
        }
    }
}
