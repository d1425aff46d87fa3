/*
 * Scrolls the grid so the current row appears a few lines below the top of the visible rows.
 */
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;
using Syncfusion.UI.Xaml.ScrollAxis;
namespace iSiMAN5.App.Extensions
{
    internal static class SfDataGridExtensions
    {
        internal static void BringSelectedTop(this SfDataGrid grid)
        {
            // A negative index means there is no current row, and nothing scrolls.
            int currentRowIndex = grid.SelectionController.CurrentCellManager.CurrentRowColumnIndex.RowIndex;
            if (currentRowIndex >= 0)
            {
                ScrollAxisBase scrollRows = grid.GetVisualContainer().ScrollRows;
                int scrollLineIndex = scrollRows.ScrollLineIndex;
                int visibleLineCount = scrollRows.LastBodyVisibleLineIndex - scrollLineIndex;
                // Scrolling to a row that is one page plus four lines past the current one brings
                // the current row near the top. For example, with row 50 and 15 visible lines, the
                // target is 61. The target is clamped to the last line.
                int targetIndex = currentRowIndex + visibleLineCount - 4;
                int rowIndex = (targetIndex < scrollRows.LineCount) ? targetIndex : (scrollRows.LineCount - 1);
                grid.ScrollInView(new RowColumnIndex(rowIndex, 0));
            }
        }
    }
}
