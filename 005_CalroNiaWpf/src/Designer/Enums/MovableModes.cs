/*
 * Options for whether and how a drawing-surface item can be moved.
 */
namespace CalroNia.Wpf.Designer.Enums
{
    public enum MovableModes
    {
        None,
        Border,
        Whole,
        // Set by the app on a canvas item that serves as the fixed background (the print map).
        Moving
    }
}
