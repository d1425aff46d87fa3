/*
 * Holds the shared settings of legacy fixed-size pins: a pin style plus a fill colour and a star
 * fill colour. The char, dot and icon pin subclasses pass their name through this constructor to
 * LegacyMarkerDisplaySettings and build their own copying and comparison on top of the members
 * here.
 */
using Calvobex.GoogleMap.Features.Markers.Legacy;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;


namespace Calvobex.GoogleMap.DisplaySettings.Markers.Legacy
{
    public class FixedSizePinDisplaySettings : LegacyMarkerDisplaySettings
    {
        public EPinStyle PinStyle { get; set; }

        public Color StarFillColor { get; set; }

        public Color FillColor { get; set; }

        #region constructors and destructor

        /// <summary>
        /// The defaults are the default pin style, a purple fill and a yellow star fill; the name
        /// is handed on unchanged to the base.
        /// </summary>
        [Obsolete("Only for serialization use."), SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
        public FixedSizePinDisplaySettings(string name)
            : base(name) {
            this.PinStyle = EPinStyle.Default;
            this.FillColor = Color.Purple;
            this.StarFillColor = Color.Yellow;
        }

        #endregion

        #region public method

        #region ICopyable members

        /// <summary>
        /// Copies only the three fields declared here and makes no call to the base CopyFrom, so
        /// whatever LegacyMarkerDisplaySettings stores stays as it was. Null or a foreign type
        /// returns without change.
        /// </summary>
        public override void CopyFrom(object obj) {
            var other = obj as FixedSizePinDisplaySettings;
            if (other == null) {
                return;
            }

            this.PinStyle = other.PinStyle;
            this.FillColor = other.FillColor;
            this.StarFillColor = other.StarFillColor;
        }

        #endregion

        public override bool Equals(object obj) {
            var other = obj as FixedSizePinDisplaySettings;
            if (other == null) {
                return false;
            }

            if (!base.Equals(obj)) {
                return false;
            }

            // The static object.Equals boxes both enum values and compares them by value.
            if (Equals(this.PinStyle, other.PinStyle) == false) {
                return false;
            }

            if (!this.StarFillColor.Equals(other.StarFillColor)) {
                return false;
            }

            if (!this.FillColor.Equals(other.FillColor)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Combines the base, style and both colour hashes by XOR. Swapping the fill and star fill
        /// colours gives the same hash, which is allowed because Equals still tells the two apart.
        /// </summary>
        public override int GetHashCode() {
            return base.GetHashCode() ^
                   this.PinStyle.GetHashCode() ^
                   this.StarFillColor.GetHashCode() ^
                   this.FillColor.GetHashCode();
        }

        #endregion
    }
}
