/*
 * Holds the shared state of map markers: LegacyMarker keeps a feature type, a latitude/longitude
 * pair and a description, and Marker adds a text. Subclasses pass their own feature type into the
 * protected constructors, which replace a null or empty description or text with a fixed default.
 * Equality is field by field, with Marker adding its text check after the base comparison and hash
 * codes combined by XOR in the same way.
 */
namespace Calvobex.GoogleMap.Features.Markers
{
    /// <summary>
    /// Defines a legacy marker with display properties.
    /// </summary>
    public abstract class LegacyMarker : IFeature
    {
        private EFeatureType _featureType;
        private double _lat;
        private double _lng;
        private string _description;

        public EFeatureType FeatureType
        {
            get { return _featureType; }
            private set { _featureType = value; }
        }
        public double Lat
        {
            get { return _lat; }
            internal set { _lat = value; }
        }
        public double Lng
        {
            get { return _lng; }
            internal set { _lng = value; }
        }
        public string Description
        {
            get { return _description; }
            internal set { _description = value; }
        }

        /// <summary>
        /// Initializes a new instance of the LegacyMarker class.
        /// </summary>
        protected LegacyMarker(EFeatureType featureType, double lat, double lng, string description)
        {
            FeatureType = featureType;
            Lat = lat; Lng = lng;
            // After construction Description is never null or empty, which GetHashCode depends on
            // because it calls Description.GetHashCode directly.
            Description = string.IsNullOrEmpty(description) ? StringDecryptor.DecryptString("", 63092) : description;
        }

        #region Comparison

        public override bool Equals(object obj)
        {
            var marker = obj as LegacyMarker;
            // Coordinates use exact double equality, and the runtime type is not compared, only
            // FeatureType.
            return ((marker != null) && (FeatureType == marker.FeatureType) && (Lat == marker.Lat) && (Lng == marker.Lng) && (Description == marker.Description));
        }
        public override int GetHashCode()
        {
            // Equal markers give equal hashes because every compared field is folded into the XOR.
            return (FeatureType.GetHashCode() ^ Lat.GetHashCode() ^ Lng.GetHashCode() ^ Description.GetHashCode());
        }

        #endregion
    }

    /// <summary>
    /// Defines a marker with display properties.
    /// </summary>
    public abstract class Marker : LegacyMarker
    {
        private string _text;

        public string Text
        {
            get { return _text; }
            internal set { _text = value; }
        }

        /// <summary>
        /// Initializes a new instance of the Marker class.
        /// </summary>
        protected Marker(EFeatureType featureType, double lat, double lng, string text, string description) : base(featureType, lat, lng, description)
        {
            // Same defaulting as Description, so Text is never null or empty after construction.
            Text = string.IsNullOrEmpty(text) ? StringDecryptor.DecryptString("", 63338) : text;
        }

        #region Comparison

        public override bool Equals(object obj)
        {
            var marker = obj as Marker;
            // Runs the base comparison first, then compares Text by ordinal string equality.
            return ((marker != null) && base.Equals(marker) && (Text == marker.Text));
        }
        public override int GetHashCode()
        {
            return (base.GetHashCode() ^ Text.GetHashCode());
        }

        #endregion
    }
}
