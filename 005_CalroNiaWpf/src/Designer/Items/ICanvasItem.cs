/*
 * An item placed on a designer canvas: its position and size in canvas units, and the rectangle
 * they span (CanvasHelper.GetBounds unions these).
 */
using System.Windows;

namespace CalroNia.Wpf.Designer.Items
{
    public interface ICanvasItem
    {
        double Left { get; set; }
        double Top { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        Rect Bounds { get; }
    }
}
