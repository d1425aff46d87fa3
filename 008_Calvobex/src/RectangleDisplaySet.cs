/*
 * Holds one rectangle together with two settings objects, one for each display mode, on top of the
 * display mode and Enabled flag kept by FeatureDisplayBase. Settings passed to the constructor are
 * poured into objects created here through CopyFrom. GetModeSettings returns the stored object for
 * a mode, and SetModeSettings refills that object in place. Two entries are equal only when the
 * base state, the rectangle and both settings match in order.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.Features;
using System.Linq;

/// <summary>
/// Internal utility class to store Display Settings for a <see cref="Rectangle"/>.
/// </summary>
internal class RectangleDisplaySet : FeatureDisplayBase
{
    /// <summary>
    /// Two elements, indexed by the int value of DisplayModeOption. The readonly array's slots are
    /// never reassigned after construction; the elements are only refilled.
    /// </summary>
    private readonly RectangleDisplaySettings[] displaySettings;

    /// <summary>
    /// Gets or sets the rectangle.
    /// </summary>
    /// <value>The rectangle.</value>
    internal Rectangle RectangleFeature { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="RectangleDisplaySet"/> class.
    /// </summary>
    /// <param name="rectangle">The rectangle.</param>
    /// <param name="displayMode">The display mode.</param>
    /// <param name="displaySettingsStd">The display settings std.</param>
    /// <param name="displaySettingsAlt">The display settings alt.</param>
    internal RectangleDisplaySet(Rectangle rectangle, DisplayModeOption displayMode, RectangleDisplaySettings displaySettingsStd, RectangleDisplaySettings displaySettingsAlt)
        : base(displayMode)
    {
        this.RectangleFeature = rectangle;
        // New objects are made, so the caller's settings instances are never stored, only handed
        // to CopyFrom.
        this.displaySettings = new RectangleDisplaySettings[] { new RectangleDisplaySettings(), new RectangleDisplaySettings() };
        this.displaySettings[(int)DisplayModeOption.Normal].CopyFrom(displaySettingsStd);
        this.displaySettings[(int)DisplayModeOption.Highlight].CopyFrom(displaySettingsAlt);
    }

    /// <summary>
    /// Gets the display settings.
    /// </summary>
    /// <param name="displayMode">The display mode.</param>
    /// <returns>The display settings of the display mode.</returns>
    internal RectangleDisplaySettings GetModeSettings(DisplayModeOption displayMode)
    {
        // Returns the stored element, not a copy, so edits through the result affect this entry.
        // Any mode whose int value is outside 0 to 1 throws IndexOutOfRangeException.
        return this.displaySettings[(int)displayMode];
    }

    /// <summary>
    /// Sets the display settings.
    /// </summary>
    /// <param name="displayMode">The display mode.</param>
    /// <param name="value">The value.</param>
    internal void SetModeSettings(DisplayModeOption displayMode, RectangleDisplaySettings value)
    {
        // Keeps the existing element and refills it, so earlier results of GetModeSettings stay
        // linked to this entry.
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
        var that = obj as RectangleDisplaySet;
        if (that == null)
            return false;

        // The base comparison, given the original obj, checks the display mode state and Enabled
        // before the rectangle is compared.
        if (!base.Equals(obj))
            return false;

        // RectangleFeature must be non-null on this instance, since its Equals is called.
        if (!this.RectangleFeature.Equals(that.RectangleFeature))
            return false;

        // SequenceEqual compares element by element in order, Std with Std and Alt with Alt, using
        // each settings object's Equals.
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
        // XOR of the base hash, the rectangle's hash and a hash combined in order from the settings
        // elements; RectangleFeature must be non-null here as well.
        return base.GetHashCode() ^ this.RectangleFeature.GetHashCode() ^ this.displaySettings.ContentHashCode();
    }
}
