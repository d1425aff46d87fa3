namespace Calvobex.GoogleMap.Features.Markers.Legacy
{
    /// <summary>
    /// Defines a pin containing an icon.
    /// </summary>
    public class IconPin : LegacyMarker
    {
        private EIconPinType _icon;

        public EIconPinType Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        /// <summary>
        /// Initializes a new instance of the &lt;see cref="IconPin"/&gt; class.
        /// </summary>
        public IconPin(double lat, double lng, string description, EIconPinType icon) : base((EFeatureType)ResourceTable.GetInt(19), lat, lng, description)
        {
            Icon = icon;
        }

        #region Comparison

        public override bool Equals(object obj)
        {
            var iconPin = obj as IconPin;
            return ((iconPin != null) && base.Equals(obj) && (Icon == iconPin.Icon));
        }
        public override int GetHashCode()
        {
            return (base.GetHashCode() ^ Icon.GetHashCode());
        }
        #endregion
    }
}
