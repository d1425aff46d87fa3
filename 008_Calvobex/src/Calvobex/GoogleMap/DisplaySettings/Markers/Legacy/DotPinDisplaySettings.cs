/*
 * Holds the settings of a legacy fixed-size pin that adds a dot colour, black by default, on top
 * of FixedSizePinDisplaySettings. CopyFrom, Equals and GetHashCode follow the base class and then
 * fold in DotColor.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Calvobex.GoogleMap.DisplaySettings.Markers.Legacy
{
    public class DotPinDisplaySettings : FixedSizePinDisplaySettings
    {
        public Color DotColor { get; set; }

        #region constructors and destructor

        [Obsolete("Only for serialization use."), SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
        public DotPinDisplaySettings()
            : base("圓點") {
            this.DotColor = Color.Black;
        }

        #endregion

        #region public methods

        #region ICopyable members

        /// <summary>
        /// Null or an object of another type returns without change; otherwise the base fields are
        /// copied before the dot colour.
        /// </summary>
        public override void CopyFrom(object obj) {
            var other = obj as DotPinDisplaySettings;
            if (other == null) {
                return;
            }

            base.CopyFrom(obj);
            this.DotColor = other.DotColor;
        }

        #endregion

        /// <summary>
        /// A CharPinDisplaySettings or an IconPinDisplaySettings is never equal to this, because
        /// the cast fails before any field is compared.
        /// </summary>
        public override bool Equals(object obj) {
            var other = obj as DotPinDisplaySettings;
            if (other == null) {
                return false;
            }

            if (!base.Equals(obj)) {
                return false;
            }

            if (!this.DotColor.Equals(other.DotColor)) {
                return false;
            }

            return true;
        }

        public override int GetHashCode() {
            return base.GetHashCode() ^
                   this.DotColor.GetHashCode();
        }

        #endregion
    }
}
