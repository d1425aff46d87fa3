/*
 * Names where the ellipsis goes when text is trimmed to fit.
 */
namespace CalroNia.Wpf.Controls
{
    public enum EllipsisPosition
    {
        Start,
        Middle,
        End
    }
}
