/*
 * Passes wheel input to the base ScrollViewer only when it can still scroll in that direction; at
 * the top or bottom the event stays unhandled and keeps bubbling to outer containers.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace CalroNia.Wpf.Controls
{
	public class AdvancedScrollViewer : ScrollViewer
	{
		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			if ((e.Delta > 0
				 && VerticalOffset != 0)
				|| (e.Delta < 0
					&& VerticalOffset < ScrollableHeight))
			{
				base.OnMouseWheel(e);
			}
		}
	}
}
