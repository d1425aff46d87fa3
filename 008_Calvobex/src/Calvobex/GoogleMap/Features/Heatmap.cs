/*
 * Holds a heatmap feature as a list of weighted points and exposes each point's latitude,
 * longitude and weight by index. Callers can walk the points from 0 to
 * WeightedLatLngCollectionCount - 1 without touching the list.
 */
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GeoData.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calvobex.GoogleMap.Features
{
    public class Heatmap : IFeature
    {
        internal List<WeightedLatLng> WeightedLatLngs
        {
            get; private set;
        }

        public EFeatureType FeatureType { get; private set; }

        /// <summary>
        /// Keeps the caller's list reference, so later edits to that list change this heatmap.
        /// </summary>
        public Heatmap(List<WeightedLatLng> weightedLatCollection)
        {
            FeatureType = EFeatureType.Heatmap;
            WeightedLatLngs = weightedLatCollection;
        }

        public int WeightedLatLngCollectionCount => WeightedLatLngs.Count;

        public double GetLat(int i) => WeightedLatLngs[i].Lat;
        public double GetLng(int i) => WeightedLatLngs[i].Lng;

        public double GetWeight(int i) => WeightedLatLngs[i].Weight;

        /// <summary>
        /// The comparison is order-sensitive: the same points in a different order are unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Heatmap;
            if (other is null) return false;

            return FeatureType == other.FeatureType &&
                WeightedLatLngs.SequenceEqual(other.WeightedLatLngs);
        }

        public override int GetHashCode()
        {
            return FeatureType.GetHashCode() ^
                WeightedLatLngs.ContentHashCode();
        }
    }
}
