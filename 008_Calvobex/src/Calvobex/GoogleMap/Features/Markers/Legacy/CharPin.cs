namespace Calvobex.GoogleMap.Features.Markers.Legacy
{
    /// <summary>
    /// Defines a pin containing a character.
    /// </summary>
    public class CharPin : LegacyMarker
    {
        private string _text;

        public string Text
        {
            get { return _text; }
            internal set { _text = value; }
        }

        /// <summary>
        /// Initializes a new instance of the CharPin class.
        /// </summary>
        public CharPin(double lat, double lng, string text, string description) : base((EFeatureType)ResourceTable.GetInt(18), lat, lng, description)
        {
            Text = string.IsNullOrEmpty(text) ? StringDecryptor.DecryptString("", 59531) : text;
        }
    }
}
