/*
 * An item that is usable only when the labeled-item checks pass and a description is also present.
 */
using System;

internal class DescribedItem : LabeledItem
{
    private String description;

    internal string Description
    {
        get { return this.description; }
        set { this.description = value; }
    }

    internal override bool CanUse()
    {
        // The base checks for a label and a valid owner run first, and a null or empty description
        // then fails the item.
        if (!base.CanUse())
            return false;
        else if (String.IsNullOrEmpty(Description))
            return false;
        else
            return true;
    }
}
