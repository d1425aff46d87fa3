/*
 * Combinable flags tuning how items are chosen for selection; None clears all.
 */
using System;

namespace CalroNia.Wpf.Designer.Enums
{
    [Flags]
    public enum ItemSelectionOptions
    {
        None = 0,
        IncludePartialSelection = 1,
        PerformHitTest = 2
    }
}
