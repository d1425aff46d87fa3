/*
 * Pairs a Pin4 with two private Pin4DisplaySettings copies, one per DisplayModeOption index. The
 * constructor and setter copy values in, so later changes to the caller's objects leave the style
 * unchanged. Equality and hashing cover the base state, the pin and both settings in order.
 */
using System.Linq;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.Features.Markers.Pins;

internal class Pin4FeatureStyle : PinDisplayBase {
	#region [Delegates/Events/Fields/Properties]
	private Pin4 pin;
	private Pin4DisplaySettings[] pinSettings;

	internal Pin4 Pin {
		get { return pin; }
		set { pin = value; }
	}
	#endregion

	#region [Ctor/Dtor]
	/// <summary>
	/// A null or non-Pin4 argument is ignored by CopyFrom, so that slot keeps the defaults: orange
	/// fill and gray post.
	/// </summary>
	internal Pin4FeatureStyle(Pin4 pin, DisplayModeOption mode, Pin4DisplaySettings iDS, Pin4DisplaySettings noDS) : base(mode) {
		this.Pin = pin;
		pinSettings = new Pin4DisplaySettings[2];
		pinSettings[0] = new Pin4DisplaySettings();
		pinSettings[1] = new Pin4DisplaySettings();
		pinSettings[0].CopyFrom(iDS);
		pinSettings[1].CopyFrom(noDS);
	}
	#endregion

	#region [Methods]
	/// <summary>
	/// The mode's integer is used as the index, so only 0 and 1 are in range. The stored instance
	/// itself is returned, so editing it changes this style directly.
	/// </summary>
	internal Pin4DisplaySettings GetPinSettings(DisplayModeOption mode) {
		return pinSettings[(int)mode];
	}

	/// <summary>
	/// Values are copied into the existing slot rather than keeping pS, which keeps the style
	/// separate from the caller's object.
	/// </summary>
	internal void SetPinSettings(DisplayModeOption m, Pin4DisplaySettings pS) {
		pinSettings[(int)m].CopyFrom(pS);
	}

	#region [EqualsGetHashCode]
	public override bool Equals(object obj) {
		Pin4FeatureStyle other = obj as Pin4FeatureStyle;
		if (other == null) {
			return false;
		}
		if (base.Equals(obj) != true) {
			return false;
		}
		if (this.Pin.Equals(other.Pin) != true) {
			return false;
		}
		return pinSettings.SequenceEqual(other.pinSettings);
	}

	public override int GetHashCode() {
		return base.GetHashCode() ^ this.Pin.GetHashCode() ^ this.pinSettings.ContentHashCode();
	}
	#endregion
	#endregion
}
