/*
 * Base for items that carry a label, a visibility flag and an owning cache entry. An item counts
 * as usable only with a non-empty label and an owner that reports itself valid.
 */
using System;

internal abstract class LabeledItem
{
    private String label;
    private Boolean isVisible;
    private CacheEntry owner;
    
    internal string Label
    {
        get { return this.label; }
        set { this.label = value; }
    }

    internal bool IsVisible
    {
        get { return this.isVisible; }
        set { this.isVisible = value; }
    }

    internal CacheEntry Owner
    {
        get { return this.owner; }
        set { this.owner = value; }
    }

    /// <summary>
    /// Subclasses add their own conditions to this check, and IsVisible plays no part in it.
    /// </summary>
    internal virtual bool CanUse()
    {
        if (string.IsNullOrEmpty(Label))
            return false;
        if (owner == null || !owner.IsValid())
            return false;
        return true;
    }
}
