/*
 * The observable list of items on a designer canvas, in drawing order.
 */
using CalroNia.Wpf.Collections;

namespace CalroNia.Wpf.Designer.Items
{
    public class GraphicalObjectCollection : RangeObservableCollection<ICanvasItem>
    {
    }
}
