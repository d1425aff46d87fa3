/*
 * Options for whether and how a drawing-surface item can be moved.
 */
namespace CalroNia.Wpf.Designer.Enums
{
    public enum MovableModes
    {
        None,
        Border,
        Whole
    }
}
