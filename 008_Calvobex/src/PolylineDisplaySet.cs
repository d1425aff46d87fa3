/*
 * Holds one polyline together with two settings objects, one for each display mode, and inherits a
 * display mode and an Enabled flag from FeatureDisplayBase. The constructor creates both settings
 * objects itself and fills them from the caller's arguments through CopyFrom. GetModeSettings
 * hands back the stored object for a mode, and SetModeSettings refills that same object in place.
 * Equality runs through the base classes first, then the polyline, then both settings in order.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.Features;
using System.Linq;

/// <summary>
/// Internal utility class to store Display Settings for an <see cref="Polyline"/>.
/// </summary>
internal class PolylineDisplaySet : FeatureDisplayBase
{
    /// <summary>
    /// Always exactly two elements, picked by casting DisplayModeOption to int. The array is
    /// created once and its slots are never reassigned; the elements are only refilled.
    /// </summary>
    private readonly PolylineDisplaySettings[] displaySettings;

    /// <summary>
    /// Gets or sets the polyline.
    /// </summary>
    /// <value>The polyline.</value>
    internal Polyline PolylineFeature { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PolylineDisplaySet"/> class.
    /// </summary>
    /// <param name="polyline">The polyline.</param>
    /// <param name="displayMode">The display mode.</param>
    /// <param name="displaySettingsStd">The display settings std.</param>
    /// <param name="displaySettingsAlt">The display settings alt.</param>
    internal PolylineDisplaySet(Polyline polyline, DisplayModeOption displayMode, PolylineDisplaySettings displaySettingsStd, PolylineDisplaySettings displaySettingsAlt)
        : base(displayMode)
    {
        this.PolylineFeature = polyline;
        // Fresh objects are created, so the array never holds the caller's instances; the caller's
        // settings are only passed to CopyFrom.
        this.displaySettings = new PolylineDisplaySettings[] { new PolylineDisplaySettings(), new PolylineDisplaySettings() };
        this.displaySettings[(int)DisplayModeOption.Normal].CopyFrom(displaySettingsStd);
        this.displaySettings[(int)DisplayModeOption.Highlight].CopyFrom(displaySettingsAlt);
    }

    /// <summary>
    /// Gets the display settings.
    /// </summary>
    /// <param name="displayMode">The display mode.</param>
    /// <returns>The display settings of the display mode.</returns>
    internal PolylineDisplaySettings GetModeSettings(DisplayModeOption displayMode)
    {
        // Returns the stored object itself, so changes the caller makes to it change this entry. A
        // mode whose int value is not 0 or 1 throws IndexOutOfRangeException.
        return this.displaySettings[(int)displayMode];
    }

    /// <summary>
    /// Sets the display settings.
    /// </summary>
    /// <param name="displayMode">The display mode.</param>
    /// <param name="value">The value.</param>
    internal void SetModeSettings(DisplayModeOption displayMode, PolylineDisplaySettings value)
    {
        // The element object stays the same and is only refilled, so a reference obtained earlier
        // from GetModeSettings sees the new values.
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
        var that = obj as PolylineDisplaySet;
        if (that == null)
            return false;

        // obj is passed on rather than that; the base checks cover the display mode state and the
        // Enabled flag before the feature is compared.
        if (!base.Equals(obj))
            return false;

        // PolylineFeature must be non-null on this instance, because Equals is called on it.
        if (!this.PolylineFeature.Equals(that.PolylineFeature))
            return false;

        // SequenceEqual compares by position with each element's Equals, so Std is checked against
        // Std and Alt against Alt; the same two settings stored in swapped modes count as unequal.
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
        // Combines the base hash, the feature hash and the hashes of both settings with XOR;
        // PolylineFeature must be non-null here too.
        return base.GetHashCode() ^ this.PolylineFeature.GetHashCode()
            ^ this.displaySettings[(int)DisplayModeOption.Normal].GetHashCode()
            ^ (this.displaySettings[(int)DisplayModeOption.Highlight].GetHashCode() * 31);
    }
}
