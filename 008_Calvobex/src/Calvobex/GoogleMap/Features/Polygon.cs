/*
 * Represents a polygon feature as an ordered list of paths, which are returned to callers through
 * the CopyTo extension.
 */
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GeoData.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calvobex.GoogleMap.Features
{
    public class Polygon : IFeature
    {
        internal List<Path> Paths { get; set; }
        public EFeatureType FeatureType { get; private set; }

        public Polygon(List<Path> paths)
        {
            FeatureType = EFeatureType.Polygon;
            Paths = paths;
        }

        public List<Path> GetPaths() => Paths.CopyTo();

        public override bool Equals(object obj)
        {
            var other = obj as Polygon;
            if (other is null) return false;

            // Paths are compared pairwise in order with each Path's own Equals, so the same paths
            // in a different order give an unequal polygon. The hash combines the type with
            // ContentHashCode of the list.
            return FeatureType == other.FeatureType &&
                Paths.SequenceEqual(other.Paths);
        }

        public override int GetHashCode()
        {
            return
                FeatureType.GetHashCode() ^
                Paths.ContentHashCode();
        }
    }
}
