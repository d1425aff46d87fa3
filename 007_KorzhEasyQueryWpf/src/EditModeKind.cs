/*
 * What a QueryPanel lets the user change in its conditions, from everything (All) to nothing
 * (None): FixedConditions keeps the set of conditions, FixedExpressions also keeps each base
 * attribute, and ValuesOnly leaves only the operand values editable. The rows and condition
 * buttons test these values. ColumnsPanel has its own nested EditModeKind.
 */
namespace Korzh.EasyQuery.Wpf {
    public enum EditModeKind {
        All,
        FixedConditions,
        FixedExpressions,
        ValuesOnly,
        None
    }
}
