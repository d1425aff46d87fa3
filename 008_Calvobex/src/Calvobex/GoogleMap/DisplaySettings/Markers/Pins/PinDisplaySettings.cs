/*
 * Base for the newer pin markers, adding a border colour, green by default, and a fill colour
 * chosen by each subclass. CopyFrom, Equals and GetHashCode extend MarkerDisplaySettings with
 * these two colours, and BuildSettingsString appends both to the base string.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml.Serialization;


namespace Calvobex.GoogleMap.DisplaySettings.Markers.Pins
{
    public abstract class PinDisplaySettings : MarkerDisplaySettings
    {
        public Color BorderColor { get; set; }

        public Color FillColor { get; set; }

        #region constructors and destructor

        /// <summary>
        /// Subclasses such as Pin3DisplaySettings pass their name and fill colour; the border
        /// colour always starts green.
        /// </summary>
        [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
        protected PinDisplaySettings(string name, Color fillColor)
            : base(name) {
            this.BorderColor = Color.Green;
            this.FillColor = fillColor;
        }

        #endregion

        #region public method

        #region ICopyable members

        /// <summary>
        /// Null or a non-pin object returns without change; otherwise the base fields are copied
        /// first, then both colours.
        /// </summary>
        public override void CopyFrom(object obj) {
            var other = obj as PinDisplaySettings;
            if (other == null) {
                return;
            }

            base.CopyFrom(obj);
            this.BorderColor = other.BorderColor;
            this.FillColor = other.FillColor;
        }

        #endregion

        /// <summary>
        /// Checks the type, then the base fields, then the border and fill colours, returning false
        /// at the first mismatch.
        /// </summary>
        public override bool Equals(object obj) {
            var other = obj as PinDisplaySettings;
            if (other == null) {
                return false;
            }

            if (!base.Equals(obj)) {
                return false;
            }

            if (!this.BorderColor.Equals(other.BorderColor)) {
                return false;
            }

            if (!this.FillColor.Equals(other.FillColor)) {
                return false;
            }

            return true;
        }

        public override int GetHashCode() {
            return base.GetHashCode() ^
                   this.BorderColor.GetHashCode() ^
                   this.FillColor.GetHashCode();
        }

        #endregion

        /// <summary>
        /// The result is the base settings string followed by the border colour hex and then the
        /// fill colour hex, with no separator. Changing this order changes every string produced
        /// for pins.
        /// </summary>
        internal override string BuildSettingsString() {
            var sb = new StringBuilder();

            sb.Append(base.BuildSettingsString());
            sb.Append(this.BorderColor.ToHtmlHex());
            sb.Append(this.FillColor.ToHtmlHex());

            return sb.ToString();
        }
    }
}
