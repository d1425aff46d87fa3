/*
 * Holds one text pin together with two settings objects, one for each display mode, on top of the
 * display mode and Active flag from PinDisplayBase. The constructor creates both settings objects
 * and fills them from its arguments through CopyFrom. GetModeSettings returns the stored object
 * for a mode, and SetModeSettings refills it in place, so the objects handed out stay valid. Two
 * entries are equal when the base state, the text pin and both settings match in order.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Markers.Legacy;
using System.Linq;

/// <summary>
/// Internal utility class to store Display Settings for an <see cref="TextPin"/>.
/// </summary>
internal class TextPinDisplaySet : PinDisplayBase
{
    /// <summary>
    /// Two elements indexed by the int value of DisplayModeOption. The readonly array's slots are
    /// never reassigned after construction; the elements are only refilled.
    /// </summary>
    private readonly TextPinDisplaySettings[] displaySettings;

    /// <summary>
    /// Gets or sets the <see cref="TextPin"/>.
    /// </summary>
    /// <value>The <see cref="TextPin"/>.</value>
    internal TextPin TextPinFeature { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="TextPinDisplaySet"/> class.
    /// </summary>
    /// <param name="textPin">The <see cref="TextPin"/></param>
    /// <param name="displayMode">The display mode.</param>
    /// <param name="displaySettingsStd">Display settings of the <paramref name="textPin"/></param>
    /// <param name="displaySettingsAlt">Display settings of the <paramref name="textPin"/></param>
    internal TextPinDisplaySet(TextPin textPin, DisplayModeOption displayMode, TextPinDisplaySettings displaySettingsStd, TextPinDisplaySettings displaySettingsAlt)
        : base(displayMode)
    {
        this.TextPinFeature = textPin;

        // Fresh objects are stored, so the caller's settings instances never enter the array; they
        // are only handed to CopyFrom.
        this.displaySettings = new TextPinDisplaySettings[] { new TextPinDisplaySettings(), new TextPinDisplaySettings() };
        this.displaySettings[(int)DisplayModeOption.Normal].CopyFrom(displaySettingsStd);
        this.displaySettings[(int)DisplayModeOption.Highlight].CopyFrom(displaySettingsAlt);
    }

    /// <summary>
    /// Gets the display settings.
    /// </summary>
    /// <param name="displayMode">The display mode.</param>
    /// <returns>The <see cref="TextPinDisplaySettings"/> associated with <see cref="DisplayModeOption"/></returns>
    internal TextPinDisplaySettings GetModeSettings(DisplayModeOption displayMode)
    {
        // Returns the stored element, not a copy, so edits through the result change this entry. A
        // mode whose int value is outside 0 to 1 throws IndexOutOfRangeException.
        return this.displaySettings[(int)displayMode];
    }

    /// <summary>
    /// Sets the display settings.
    /// </summary>
    /// <param name="displayMode">The display mode.</param>
    /// <param name="value">The value.</param>
    internal void SetModeSettings(DisplayModeOption displayMode, TextPinDisplaySettings value)
    {
        // Keeps the same element and refills it, so references obtained earlier from
        // GetModeSettings see the new values.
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
        var that = obj as TextPinDisplaySet;
        if (that == null)
            return false;

        // The base comparison, given the original obj, checks the display mode state and Active
        // before the text pin is compared.
        if (!base.Equals(obj))
            return false;

        // TextPinFeature must be non-null on this instance, since its Equals is called.
        if (!this.TextPinFeature.Equals(that.TextPinFeature))
            return false;

        // SequenceEqual compares element by element in order with each settings object's Equals:
        // Std must match Std and Alt must match Alt.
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
        // Combines the base hash, the text pin's hash and each settings object's hash with XOR;
        // TextPinFeature must be non-null here as well.
        return base.GetHashCode() ^ this.TextPinFeature.GetHashCode()
            ^ (this.displaySettings[(int)DisplayModeOption.Normal].GetHashCode() * 31)
            ^ this.displaySettings[(int)DisplayModeOption.Highlight].GetHashCode();
    }
}
