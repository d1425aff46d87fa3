/*
 * Base for pin marker entries that adds an Active flag, starting true, to the display state kept
 * by DisplayStateBase. Equality and hashing first defer to DisplayStateBase and then take the flag
 * into account.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.Features;

/// <summary>
/// The pin entries call this class's Equals and GetHashCode through base before comparing their own
/// feature and settings.
/// </summary>
internal abstract class PinDisplayBase : DisplayStateBase
{
    /// <summary>
    /// Gets or sets a value indicating whether this instance is active.
    /// </summary>
    /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
    internal bool Active { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PinDisplayBase"/> class.
    /// </summary>
    /// <param name="displayMode">The display mode.</param>
    internal PinDisplayBase(DisplayModeOption displayMode)
        : base(displayMode)
    {
        // Pins start active, unlike the line and rectangle entries, which start disabled.
        this.Active = true;
    }

    /// <summary>
    /// Returns false for null or any object that is not a PinDisplayBase, then requires the
    /// DisplayStateBase checks to pass and the Active flags to match.
    /// </summary>
    public override bool Equals(object obj)
    {
        var that = obj as PinDisplayBase;
        if (that == null)
            return false;

        if (!base.Equals(obj))
            return false;

        return this.Active == that.Active;
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode()
    {
        // Active adds 1 or 0 by XOR: with a base hash of 10, an active pin hashes to 11 and an
        // inactive one to 10.
        return base.GetHashCode() ^ this.Active.GetHashCode();
    }
}
