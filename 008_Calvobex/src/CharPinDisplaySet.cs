/*
 * Holds one character pin together with two settings objects, one for each display mode, and
 * inherits a display mode and an Active flag from PinDisplayBase. The constructor builds both
 * settings objects itself and fills them from its arguments through CopyFrom. After that,
 * GetModeSettings returns the stored object for a mode and SetModeSettings refills it in place.
 * Equality walks up through the base classes, then compares the pin, then both settings in order.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Markers.Legacy;
using System.Linq;

/// <summary>
/// Internal utility class to store Display Settings for an <see cref="CharPin"/>.
/// </summary>
internal class CharPinDisplaySet : PinDisplayBase
{
    /// <summary>
    /// Exactly two elements, chosen by casting DisplayModeOption to int. The slots are never
    /// reassigned after construction; the elements are only refilled.
    /// </summary>
    private readonly CharPinDisplaySettings[] displaySettings;

    /// <summary>
    /// Gets or sets the <see cref="CharPin"/>.
    /// </summary>
    /// <value>The <see cref="CharPin"/>.</value>
    internal CharPin CharPinFeature { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="CharPinDisplaySet"/> class.
    /// </summary>
    /// <param name="charPin">The <see cref="CharPin"/></param>
    /// <param name="displayMode">The display mode.</param>
    /// <param name="displaySettingsStd">Display settings of the <paramref name="charPin"/></param>
    /// <param name="displaySettingsAlt">Display settings of the <paramref name="charPin"/></param>
    internal CharPinDisplaySet(CharPin charPin, DisplayModeOption displayMode, CharPinDisplaySettings displaySettingsStd, CharPinDisplaySettings displaySettingsAlt)
        : base(displayMode)
    {
        this.CharPinFeature = charPin;

        // Objects created here, rather than the arguments, go into the array; the arguments are
        // only read through CopyFrom.
        this.displaySettings = new CharPinDisplaySettings[] { new CharPinDisplaySettings(), new CharPinDisplaySettings() };
        this.displaySettings[(int)DisplayModeOption.Normal].CopyFrom(displaySettingsStd);
        this.displaySettings[(int)DisplayModeOption.Highlight].CopyFrom(displaySettingsAlt);
    }

    /// <summary>
    /// Gets the display settings.
    /// </summary>
    /// <param name="displayMode">The display mode.</param>
    /// <returns>The <see cref="CharPinDisplaySettings"/> associated with <see cref="DisplayModeOption"/></returns>
    internal CharPinDisplaySettings GetModeSettings(DisplayModeOption displayMode)
    {
        // Returns the stored object itself, so a caller changing it changes this entry. A mode
        // whose int value is not 0 or 1 throws IndexOutOfRangeException.
        return this.displaySettings[(int)displayMode];
    }

    /// <summary>
    /// Sets the display settings.
    /// </summary>
    /// <param name="displayMode">The display mode.</param>
    /// <param name="value">The value.</param>
    internal void SetModeSettings(DisplayModeOption displayMode, CharPinDisplaySettings value)
    {
        // Refills the existing element instead of replacing it, so references obtained earlier
        // from GetModeSettings see the update.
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
        var that = obj as CharPinDisplaySet;
        if (that == null)
            return false;

        // Passes obj on, so the base checks cover the display mode state and the Active flag
        // before the pin is compared.
        if (!base.Equals(obj))
            return false;

        // CharPinFeature must be non-null on this instance, because Equals is called on it.
        if (!this.CharPinFeature.Equals(that.CharPinFeature))
            return false;

        // SequenceEqual compares by position with each element's Equals: Std against Std, then Alt
        // against Alt.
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
        // XOR of the base hash, the pin's hash and a hash combined from both settings in order;
        // CharPinFeature must be non-null here too.
        return base.GetHashCode() ^ this.CharPinFeature.GetHashCode() ^ this.displaySettings.ContentHashCode();
    }
}
