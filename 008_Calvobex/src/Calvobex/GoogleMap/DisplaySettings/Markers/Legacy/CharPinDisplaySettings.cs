/*
 * Holds the settings of a legacy fixed-size pin that adds a text colour to what
 * FixedSizePinDisplaySettings keeps. Copying, equality and hashing each defer to the base class
 * first and then handle TextColor, so two instances compare equal only when every inherited field
 * and the text colour match.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Calvobex.GoogleMap.DisplaySettings.Markers.Legacy
{
    public class CharPinDisplaySettings : FixedSizePinDisplaySettings
    {
        public Color TextColor { get; set; }

        #region constructors and destructor

        /// <summary>
        /// The parameterless constructor passes a fixed name to the base and sets the text colour
        /// to blue by default; the inherited pin style and colours are set by the base constructor
        /// first.
        /// </summary>
        [Obsolete("Only for serialization use."), SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
        public CharPinDisplaySettings()
            : base("字母") {
            this.TextColor = Color.Blue;
        }

        #endregion

        #region public method

        #region ICopyable members

        /// <summary>
        /// Any object that is not a CharPinDisplaySettings, including null, leaves this instance
        /// untouched rather than copying only the shared base fields.
        /// </summary>
        public override void CopyFrom(object obj) {
            var other = obj as CharPinDisplaySettings;
            if (other == null) {
                return;
            }

            base.CopyFrom(obj);
            this.TextColor = other.TextColor;
        }

        #endregion

        public override bool Equals(object obj) {
            var other = obj as CharPinDisplaySettings;
            if (other == null) {
                return false;
            }

            if (!base.Equals(obj)) {
                return false;
            }

            if (!this.TextColor.Equals(other.TextColor)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// XOR of the base hash with the colour hash, so instances that are equal under Equals
        /// produce the same value.
        /// </summary>
        public override int GetHashCode() {
            return base.GetHashCode() ^
                   this.TextColor.GetHashCode();
        }

        #endregion

        // Font size suffix and font style of the char pin label; the page's values for them are
        // among the hidden strings, and the string decryptor yields an empty text for each.
        internal static readonly string StrokeWeightExtension = string.Empty;
        internal static readonly string StrokeStyleExtension = string.Empty;
    }
}
