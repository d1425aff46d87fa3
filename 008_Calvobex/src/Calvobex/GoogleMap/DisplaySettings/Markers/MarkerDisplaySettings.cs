using System;
using System.Text;
using Graphics = System.Drawing.Graphics;

namespace Calvobex.GoogleMap.DisplaySettings.Markers
{
    /// <summary>
    /// Pin Markers Clas, itself and childern of this class are used
    /// to draw each marer on intial display and also when map zoom
    /// changed.
    /// </summary>
    public abstract class MarkerDisplaySettings : LegacyMarkerDisplaySettings
    {
        /// <summary>
        /// Size to produce markers at
        /// </summary>
        public EMarkerSize Size { get; set; } = EMarkerSize.Medium;

        /// <summary>
        /// Text rendered color if the marker has text
        /// </summary>
        public Color TextColor { get; set; } = Color.Blue;

        /// <summary>
        /// Marker text position relative to the pin location
        /// </summary>
        public EMarkerTextPosition TextPosition { get; set; } = EMarkerTextPosition.Inside;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Unique name for the marker</param>
        protected MarkerDisplaySettings(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Copy marker display settings from another marker display settings
        /// </summary>
        /// <param name="obj"></param>
        public override void CopyFrom(object obj)
        {
            MarkerDisplaySettings marker = obj as MarkerDisplaySettings;
            if (marker == null)
                return;

            Size = marker.Size;
            TextColor = marker.TextColor;
            TextPosition = marker.TextPosition;
        }

        /// <summary>
        /// Test if this marker display settings match the given object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            MarkerDisplaySettings markerDisplaySettings = obj as MarkerDisplaySettings;
            if (markerDisplaySettings == null)
                return false;

            if (base.Equals(obj) == false)
                return false;

            if (Size != markerDisplaySettings.Size)
                return false;

            if (TextColor.Equals(markerDisplaySettings.TextColor) != true)
                return false;

            return (TextPosition == markerDisplaySettings.TextPosition);
        }

        /// <summary>
        /// The get hash code.
        /// </summary>
        /// <returns>
        /// The hash code value.
        /// </returns>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Size.GetHashCode() ^ TextColor.GetHashCode() ^ TextPosition.GetHashCode();
        }

        /// <summary>
        /// Used to trigger an image change
        /// </summary>
        /// <returns></returns>
        internal override string BuildSettingsString()
        {
            StringBuilder hashCode = new StringBuilder();
            hashCode.Append(base.BuildSettingsString());
            hashCode.Append(MarkerSizeExtensions.ToText(Size));
            hashCode.Append(TextColor.ToHtmlHex());
            hashCode.Append(FormattingExtensions.FormatInt((int)TextPosition));
            return hashCode.ToString();
        }

        /// <summary>
        /// Used to draw marker.
        /// </summary>
        /// <param name="g"></param>
        internal abstract void Draw(Graphics g);

        //
        // members
        //
        internal static string KeyPrefix = "Name";

        internal static string KeySuffix = "DSType";
    }
}
