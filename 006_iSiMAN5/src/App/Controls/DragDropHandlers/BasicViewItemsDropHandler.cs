/*
 * Adds one rule to the default gong drop handling: an item that reports it cannot move to another
 * group may only be dropped into the control it was dragged from.
 */
using GongSolutions.Wpf.DragDrop;
using System.Windows;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.App.Controls.DragDropHandlers
{
    public class BasicViewItemsDropHandler : DefaultDropHandler
	{
		public override void DragOver(IDropInfo dropInfo)
		{
			// DragOver and Drop run the same test, so both the drag feedback and the drop itself
			// refuse a cross-control move. Any other data falls through to the default behavior.
			if (dropInfo.Data is BasicViewItemBase item && !item.CanMoveToAnotherGroup && dropInfo.VisualTarget != dropInfo.DragInfo.VisualSource)
			{
				dropInfo.Effects = DragDropEffects.None;
				return;
			}
			base.DragOver(dropInfo);
		}

		public override void Drop(IDropInfo dropInfo)
		{
			if (dropInfo.Data is BasicViewItemBase item && !item.CanMoveToAnotherGroup && dropInfo.VisualTarget != dropInfo.DragInfo.VisualSource)
			{
				dropInfo.Effects = DragDropEffects.None;
				return;
			}
			base.Drop(dropInfo);
		}

	}
}
