/*
 * Holds one dot pin together with two settings objects, one for each display mode, on top of the
 * display mode and Active flag from PinDisplayBase. The constructor creates both settings objects
 * and fills them from its arguments through CopyFrom. GetModeSettings returns the stored object
 * for a mode, and SetModeSettings refills that object in place. Two entries are equal when the
 * base state, the dot pin and both settings match in order.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Markers.Legacy;
using System.Linq;

/// <summary>
/// Internal utility class to store Display Settings for an <see cref="DotPin"/>.
/// </summary>
internal class DotPinDisplaySet : PinDisplayBase
{
    /// <summary>
    /// Two elements indexed by the int value of DisplayModeOption. The readonly array's slots are
    /// never reassigned after construction; the elements are only refilled.
    /// </summary>
    private readonly DotPinDisplaySettings[] displaySettings;

    /// <summary>
    /// Gets or sets the <see cref="DotPin"/>.
    /// </summary>
    /// <value>The <see cref="DotPin"/>.</value>
    internal DotPin DotPinFeature { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="DotPinDisplaySet"/> class.
    /// </summary>
    /// <param name="dotPin">The <see cref="DotPin"/></param>
    /// <param name="displayMode">The display mode.</param>
    /// <param name="displaySettingsStd">Display settings of the <paramref name="dotPin"/></param>
    /// <param name="displaySettingsAlt">Display settings of the <paramref name="dotPin"/></param>
    internal DotPinDisplaySet(DotPin dotPin, DisplayModeOption displayMode, DotPinDisplaySettings displaySettingsStd, DotPinDisplaySettings displaySettingsAlt)
        : base(displayMode)
    {
        this.DotPinFeature = dotPin;

        // New objects fill the array, so the caller's settings instances are never stored, only
        // passed to CopyFrom.
        this.displaySettings = new DotPinDisplaySettings[] { new DotPinDisplaySettings(), new DotPinDisplaySettings() };
        this.displaySettings[(int)DisplayModeOption.Normal].CopyFrom(displaySettingsStd);
        this.displaySettings[(int)DisplayModeOption.Highlight].CopyFrom(displaySettingsAlt);
    }

    /// <summary>
    /// Gets the display settings.
    /// </summary>
    /// <param name="displayMode">The display mode.</param>
    /// <returns>The <see cref="DotPinDisplaySettings"/> associated with <see cref="DisplayModeOption"/></returns>
    internal DotPinDisplaySettings GetModeSettings(DisplayModeOption displayMode)
    {
        // Returns the stored element, not a copy, so edits through the result affect this entry. A
        // mode whose int value is outside 0 to 1 throws IndexOutOfRangeException.
        return this.displaySettings[(int)displayMode];
    }

    /// <summary>
    /// Sets the display settings.
    /// </summary>
    /// <param name="displayMode">The display mode.</param>
    /// <param name="value">The value.</param>
    internal void SetModeSettings(DisplayModeOption displayMode, DotPinDisplaySettings value)
    {
        // Keeps the existing element and refills it, so earlier results of GetModeSettings stay in
        // step with this entry.
        this.displaySettings[(int)displayMode].CopyFrom(value);
    }

    /// <summary>
    /// Determines whether the specified object is equal to this instance.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    /// true if the specified object  is equal to the current object; otherwise, false.
    /// </returns>
    public override bool Equals(object obj)
    {
        var that = obj as DotPinDisplaySet;
        if (that == null)
            return false;

        // The base checks, given the original obj, compare the display mode state and Active
        // before the dot pin.
        if (!base.Equals(obj))
            return false;

        // DotPinFeature must be non-null on this instance, since its Equals is called.
        if (!this.DotPinFeature.Equals(that.DotPinFeature))
            return false;

        // SequenceEqual compares element by element in order with each settings object's Equals,
        // so the Std and Alt settings must each match their counterpart.
        return this.displaySettings.SequenceEqual(that.displaySettings);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode()
    {
        // Combines the base hash, the dot pin's hash and each settings object's hash by XOR;
        // DotPinFeature must be non-null here as well.
        return base.GetHashCode() ^ this.DotPinFeature.GetHashCode() ^ this.displaySettings[(int)DisplayModeOption.Normal].GetHashCode() ^ (this.displaySettings[(int)DisplayModeOption.Highlight].GetHashCode() * 31);
    }
}
