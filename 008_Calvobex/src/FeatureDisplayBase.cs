/*
 * Base for line and rectangle entries that adds an Enabled flag, starting false, to the display
 * state kept by DisplayStateBase. Its equality and hash first defer to DisplayStateBase and then
 * fold in the flag.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.Features;

/// <summary>
/// Derived entries call this class's Equals and GetHashCode through base before comparing their own
/// feature and settings.
/// </summary>
internal abstract class FeatureDisplayBase : DisplayStateBase
{
    /// <summary>
    /// Gets or sets a value indicating whether this instance is enabled.
    /// </summary>
    /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
    internal bool Enabled { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="FeatureDisplayBase"/> class.
    /// </summary>
    /// <param name="displayMode">The display mode.</param>
    internal FeatureDisplayBase(DisplayModeOption displayMode)
        : base(displayMode)
    {
        // New entries start disabled.
        this.Enabled = false;
    }

    /// <summary>
    /// Returns false for null or any object that is not a FeatureDisplayBase, then requires the
    /// DisplayStateBase checks to pass and the Enabled flags to match.
    /// </summary>
    public override bool Equals(object obj)
    {
        var that = obj as FeatureDisplayBase;
        if (that == null)
            return false;

        if (!base.Equals(obj))
            return false;

        return this.Enabled == that.Enabled;
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode()
    {
        // bool.GetHashCode gives 1 for true and 0 for false, so Enabled only flips the lowest bit:
        // a base hash of 6 becomes 7 when enabled and stays 6 when disabled.
        return base.GetHashCode() ^ this.Enabled.GetHashCode();
    }
}
