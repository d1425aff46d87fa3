/*
 * A legacy map marker that adds a text label to the base marker's feature type, coordinates and
 * description.
 */
using Calvobex.GoogleMap.Features.Collections;
using Calvobex.GoogleMap.Features.Markers.Legacy;

namespace Calvobex.GoogleMap.Features.Markers.Legacy
{
    public class TextPin : LegacyMarker
    {
        private string  bfn;
        public string   Text
        {get { return bfn;} internal set{this.bfn = value;}}

        public TextPin(double lat, double lng, string text, string description) : base(EFeatureType.TextPin, lat, lng, description)
        {
            // Null or empty text is stored as an empty string, so Text is not null after
            // construction.
            Text = string.IsNullOrEmpty(text) ? "" : text;
        }
    }
}
