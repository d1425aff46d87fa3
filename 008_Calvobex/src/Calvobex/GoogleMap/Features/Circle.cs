/*
 * Represents a circular map feature as a center point and a radius, tagged with
 * EFeatureType.Circle. The center is handed out through the CopyTo extension rather than as the
 * stored field. Two circles are equal only when type, center and radius all match.
 */
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GeoData.Extensions;
using System;

namespace Calvobex.GoogleMap.Features
{
    public class Circle : IFeature
    {
        internal LatLng Center { get; set; }
        internal double Radius { get; set; }
        public EFeatureType FeatureType { get; private set; }

        public Circle(LatLng center, double radius)
        {
            FeatureType = EFeatureType.Circle;
            Radius = radius;
            Center = center;
        }

        public LatLng GetCenter() => Center.CopyTo();
        public double GetRadius() => Radius;

        /// <summary>
        /// The hash XORs the same three values that Equals compares.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Circle;
            if (other is null) return false;

            return FeatureType == other.FeatureType &&
                Center.Equals(other.Center) &&
                Radius == other.Radius;
        }

        public override int GetHashCode()
        {
            return
                FeatureType.GetHashCode() ^
                Center.GetHashCode() ^
                Radius.GetHashCode();
        }
    }
}
