/*
 * Represents a rectangular map feature over latitude/longitude bounds, with a feature type fixed
 * in the constructor. The constructor stores a new LatLngBounds made from its argument, GetBounds
 * returns the result of CopyTo rather than the field itself, and equality pairs the feature type
 * with LatLngBounds' own Equals and hash code.
 */
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GeoData.Extensions;

namespace Calvobex.GoogleMap.Features
{
    /// <summary>
    /// Describing a simple rectangle.
    /// </summary>
    public class Rectangle : IFeature
    {
        private LatLngBounds _bounds;
        private EFeatureType _featureType;
        
        #region Properties

        internal LatLngBounds Bounds
        {
            get { return _bounds; }
            set { _bounds = value; }
        }

        public EFeatureType FeatureType
        {
            get { return _featureType; }
            private set { _featureType = value; }
        }
        #endregion

        /// <summary>
        /// Initializes a new rectangle.
        /// </summary>
        public Rectangle(LatLngBounds bounds)
        {
            FeatureType = (EFeatureType)ResourceTable.GetInt(12);
            Bounds = new LatLngBounds(bounds);
        }

        public LatLngBounds GetBounds()
        {
            return Bounds.CopyTo();
        }

        #region Comparison

        public override bool Equals(object obj)
        {
            var rectangle = obj as Rectangle;
            // A null or non-Rectangle argument gives false before Bounds.Equals is reached.
            return (rectangle != null) && (FeatureType == rectangle.FeatureType) && (Bounds.Equals(rectangle.Bounds));
        }
        public override int GetHashCode()
        {
            return (FeatureType.GetHashCode() ^ Bounds.GetHashCode());
        }
        #endregion
    }
}
