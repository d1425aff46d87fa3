/*
 * Holds display settings for a text pin marker: scale, rotation, font size and weight, and fill
 * and text colors. The scale and rotation setters force values into ranges read from ResourceTable
 * and substitute a fallback instead of throwing. The constructor and CopyFrom both assign through
 * the setters, so every value passes the same checks. Equals and GetHashCode combine the base
 * comparison with all six fields.
 */
namespace Calvobex.GoogleMap.DisplaySettings.Markers.Legacy
{
    public class TextPinDisplaySettings : LegacyMarkerDisplaySettings
    {
        private double ScaleFactorAttribute;
        private int RotationDegreeAttribute;
        private int FontSizeAttribute;
        private bool FontBoldAttribute;
        private Color FillColorAttribute;
        private Color TextColorAttribute;

        public double ScaleFactor
        {
            get { return (this.ScaleFactorAttribute); }
            set
            {
                // A value at or below ResourceTable double 1, or above double 17, is replaced by
                // double 18. A bad scale is therefore never rejected; it silently falls back.
                if ((value <= ResourceTable.GetDouble(1)) || (value > ResourceTable.GetDouble(17))) { this.ScaleFactorAttribute = ResourceTable.GetDouble(18); }
                else { this.ScaleFactorAttribute = value; }
            }
        }

        public int RotationDegree
        {
            get { return (this.RotationDegreeAttribute); }
            set
            {
                // Accepts values within ResourceTable ints 283 to 191 inclusive. Anything outside
                // resets rotation to 0, not to the nearest bound.
                if ((value >= ResourceTable.GetInt(283)) && (value <= ResourceTable.GetInt(191))) { this.RotationDegreeAttribute = value; }
                else { this.RotationDegreeAttribute = 0; }
            }
        }

        public int FontSize
        {
            get { return (this.FontSizeAttribute); }
            set { this.FontSizeAttribute = value; }
        }

        public bool FontBold
        {
            get { return (this.FontBoldAttribute); }
            set { this.FontBoldAttribute = value; }
        }

        public Color FillColor
        {
            get { return (this.FillColorAttribute); }
            set { this.FillColorAttribute = value; }
        }

        public Color TextColor
        {
            get { return (this.TextColorAttribute); }
            set { this.TextColorAttribute = value; }
        }

        /// <summary>
        /// Passes "TextPin" to the base. Defaults go through the property setters, so the scale
        /// default from ResourceTable double 6 is still checked against the scale range.
        /// </summary>
        public TextPinDisplaySettings()
            : base("TextPin")
        {
            this.ScaleFactor = ResourceTable.GetDouble(6);
            this.FontSize = ResourceTable.GetInt(31);
            this.FontBold = false;
            this.TextColor = Color.Red;
            this.RotationDegree = 0;
            this.FillColor = Color.LightGreen;
        }

        /// <summary>
        /// Anything that is not a TextPinDisplaySettings, null included, leaves this object
        /// untouched. Only the six fields declared here are copied; base state is not touched.
        /// </summary>
        public override void CopyFrom(object obj)
        {
            TextPinDisplaySettings textPinDisplaySettings = obj as TextPinDisplaySettings;
            if (textPinDisplaySettings == null) return;
            this.ScaleFactor = textPinDisplaySettings.ScaleFactor;
            this.RotationDegree = textPinDisplaySettings.RotationDegree;
            this.TextColor = textPinDisplaySettings.TextColor;
            this.FontSize = textPinDisplaySettings.FontSize;
            this.FillColor = textPinDisplaySettings.FillColor;
            this.FontBold = textPinDisplaySettings.FontBold;
        }

        /// <summary>
        /// Requires base.Equals and all six fields to match; ScaleFactor uses exact double
        /// comparison, so a tiny difference makes two settings unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            TextPinDisplaySettings textPinDisplaySettings = obj as TextPinDisplaySettings;
            if (textPinDisplaySettings == null) return (false);
            if (!base.Equals(obj) ||
                (this.ScaleFactor != textPinDisplaySettings.ScaleFactor) ||
                (this.RotationDegree != textPinDisplaySettings.RotationDegree) ||
                (this.FontSize != textPinDisplaySettings.FontSize) ||
                (this.FontBold != textPinDisplaySettings.FontBold) ||
                (!this.FillColor.Equals(textPinDisplaySettings.FillColor)) ||
                (!this.TextColor.Equals(textPinDisplaySettings.TextColor))) return (false);
            else return (true);
        }

        /// <summary>
        /// XORs the base hash with the hashes of every field compared in Equals, so equal objects
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (base.GetHashCode() ^
                    this.ScaleFactor.GetHashCode() ^ this.RotationDegree.GetHashCode()
                    ^ this.FontSize.GetHashCode() ^ this.FontBold.GetHashCode()
                    ^ this.FillColor.GetHashCode() ^ this.TextColor.GetHashCode());
        }
    }
}
