/*
 * Selection controller that scrolls the grid after a new selected item is set, so the current row
 * comes into view. A row above the visible area is scrolled to directly. A row below it is brought
 * in by scrolling to a target further down.
 */
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace iSiMAN5.App.Controls.Syncfusion
{
    internal class GridSelectionControllerExt : GridSelectionController
    {
        public GridSelectionControllerExt(SfDataGrid datagrid) : base(datagrid)
        {
        }

        protected override void ProcessSelectedItemChanged(SelectionPropertyChangedHandlerArgs handle)
        {
            base.ProcessSelectedItemChanged(handle);

            if (handle.NewValue is not null)
            {
                var rowIndex = CurrentCellManager.CurrentRowColumnIndex.RowIndex;

                var scroll = GridHelper.GetVisualContainer(DataGrid).ScrollRows;
                var scrollLineIndex = scroll.ScrollLineIndex;
                var lastVisibleNonEmptyLineIndex = scroll.LastBodyVisibleLineIndex;

                if (rowIndex < scrollLineIndex)
                {
                    if (rowIndex < 0)
                        rowIndex = 0;

                    DataGrid.ScrollInView(new RowColumnIndex(rowIndex, 0));
                }
                else if (rowIndex > lastVisibleNonEmptyLineIndex)
                {
                    var rows = lastVisibleNonEmptyLineIndex - scrollLineIndex;
                    var scrolledRowIndex = rowIndex + rows - 1;
                    var scrolled = scrolledRowIndex < scroll.LineCount ? scrolledRowIndex : scroll.LineCount - 1;
                    if (scrolled < 0)
                        scrolled = 0;
                    DataGrid.ScrollInView(new RowColumnIndex(scrolled, 0));
                }
            }
        }
    }
}
