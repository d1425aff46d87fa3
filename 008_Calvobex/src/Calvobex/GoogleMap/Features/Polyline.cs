/*
 * Represents a polyline feature built on a single path, which is returned to callers through the
 * CopyTo extension.
 */
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GeoData.Extensions;
using System;
using System.Linq;

namespace Calvobex.GoogleMap.Features
{
    public class Polyline : IFeature
    {
        internal Path Path { get; set; }
        public EFeatureType FeatureType { get; private set; }

        public Polyline(Path path)
        {
            FeatureType = EFeatureType.Polyline;
            Path = path;
        }

        public Path GetPath() => Path.CopyTo();

        public override bool Equals(object obj)
        {
            var other = obj as Polyline;
            if (other is null) return false;

            // Equality looks at the path's points in order rather than at the Path object itself,
            // so two polylines with equal point sequences match. The hash is taken from
            // Path.GetHashCode.
            return FeatureType == other.FeatureType &&
                Path.LatLngs.SequenceEqual(other.Path.LatLngs);
        }

        public override int GetHashCode()
        {
            return
                FeatureType.GetHashCode() ^
                Path.GetHashCode();
        }
    }
}
