/*
 * Holds one icon pin together with two settings objects, one for each display mode, and inherits a
 * display mode and an Active flag from PinDisplayBase. Settings given to the constructor are
 * copied into objects created here through CopyFrom. GetModeSettings returns the stored object for
 * a mode, and SetModeSettings refills that same object. Equality chains through the base classes,
 * then the icon pin, then both settings in order.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Markers.Legacy;
using System.Linq;

/// <summary>
/// Internal utility class to store Display Settings for an <see cref="IconPin"/>.
/// </summary>
internal class IconPinDisplaySet : PinDisplayBase
{
    /// <summary>
    /// Always two elements, picked by casting DisplayModeOption to int. The slots are never
    /// reassigned after construction; the elements are only refilled.
    /// </summary>
    private readonly IconPinDisplaySettings[] displaySettings;

    /// <summary>
    /// Gets or sets the <see cref="IconPin"/>.
    /// </summary>
    /// <value>The <see cref="IconPin"/>.</value>
    internal IconPin IconPinFeature { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="IconPinDisplaySet"/> class.
    /// </summary>
    /// <param name="iconPin">The <see cref="IconPin"/></param>
    /// <param name="displayMode">The display mode.</param>
    /// <param name="displaySettingsStd">Display settings of the <paramref name="iconPin"/></param>
    /// <param name="displaySettingsAlt">Display settings of the <paramref name="iconPin"/></param>
    internal IconPinDisplaySet(IconPin iconPin, DisplayModeOption displayMode, IconPinDisplaySettings displaySettingsStd, IconPinDisplaySettings displaySettingsAlt)
        : base(displayMode)
    {
        this.IconPinFeature = iconPin;

        // The array gets objects made here, not the arguments, which are only read through
        // CopyFrom.
        this.displaySettings = new IconPinDisplaySettings[] { new IconPinDisplaySettings(), new IconPinDisplaySettings() };
        this.displaySettings[(int)DisplayModeOption.Normal].CopyFrom(displaySettingsStd);
        this.displaySettings[(int)DisplayModeOption.Highlight].CopyFrom(displaySettingsAlt);
    }

    /// <summary>
    /// Gets the display settings.
    /// </summary>
    /// <param name="displayMode">The display mode.</param>
    /// <returns>The <see cref="IconPinDisplaySettings"/> associated with <see cref="DisplayModeOption"/></returns>
    internal IconPinDisplaySettings GetModeSettings(DisplayModeOption displayMode)
    {
        // Returns the stored object itself, so changes the caller makes to it alter this entry. A
        // mode whose int value is not 0 or 1 throws IndexOutOfRangeException.
        return this.displaySettings[(int)displayMode];
    }

    /// <summary>
    /// Sets the display settings.
    /// </summary>
    /// <param name="displayMode">The display mode.</param>
    /// <param name="value">The value.</param>
    internal void SetModeSettings(DisplayModeOption displayMode, IconPinDisplaySettings value)
    {
        // The element is refilled rather than replaced, so a reference obtained earlier from
        // GetModeSettings reflects the new values.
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
        var that = obj as IconPinDisplaySet;
        if (that == null)
            return false;

        // obj is passed on; the base checks cover the display mode state and the Active flag
        // before the icon pin is compared.
        if (!base.Equals(obj))
            return false;

        // IconPinFeature must be non-null on this instance, because Equals is called on it.
        if (!this.IconPinFeature.Equals(that.IconPinFeature))
            return false;

        // SequenceEqual compares by position, Std with Std and Alt with Alt, using each element's
        // Equals; the same settings stored in swapped modes count as unequal.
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
        // XOR of the base hash, the icon pin's hash and the hashes of both settings elements; IconPinFeature must be
        // non-null here too.
        return base.GetHashCode() ^ this.IconPinFeature.GetHashCode() ^ (this.displaySettings[(int)DisplayModeOption.Normal].GetHashCode() * 31) ^ this.displaySettings[(int)DisplayModeOption.Highlight].GetHashCode();
    }
}
