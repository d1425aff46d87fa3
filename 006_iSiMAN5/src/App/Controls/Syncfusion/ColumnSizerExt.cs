/*
 * Column sizer that measures text in the Roboto font and uses different margins for height and
 * width measurement. It shares star width among columns according to each column's ColumnRatio
 * attached value.
 */
using iSiMAN5.App.Controls.AttachedProperties;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace iSiMAN5.App.Controls.Syncfusion;

public class ColumnSizerExt : GridColumnSizer
{
    public ColumnSizerExt(SfDataGrid grid) : base(grid)
    {
        FontFamily = new FontFamily(new Uri("pack://application:,,,/MaterialDesignThemes.Wpf;component/Resources/Roboto/"), "./#Roboto");
    }

    /// <summary>
    /// Gives the first remaining column its floored unit share times its ratio, one column per
    /// pass. When the width actually set differs from the request, the columns already sized go
    /// back into the list and their width returns to the pool, so the shares are worked out again
    /// without the adjusted column.
    /// </summary>
    protected override void SetStarWidth(double remainingColumnWidth, IEnumerable<GridColumn> remainingColumns)
    {
        var processedColumns = new List<GridColumn>();
        var listOfColumns = remainingColumns.ToList();
        var remainingWidth = remainingColumnWidth;

        while (listOfColumns.Count > 0)
        {
            var resized = false;
            var width = 0.0;
            var remainingColumnCount = 0;
            foreach (var column in listOfColumns)
                remainingColumnCount += SfDataGridAttachedProperties.GetColumnRatio(column);
            // For example, 900 over ratios 1 and 2 gives a unit of 300, so the first column asks
            // for 300; after 300 is subtracted, the next asks for floor(600/2)*2 = 600.
            var columnWidth = Math.Floor(remainingWidth / remainingColumnCount);

            var firstColumn = listOfColumns.First();
            columnWidth *= SfDataGridAttachedProperties.GetColumnRatio(firstColumn);
            var actualWidth = SetColumnWidth(firstColumn, columnWidth);

            // A zero request never counts as a resize, so zero-width columns do not restart the
            // sharing.
            if (columnWidth != actualWidth && columnWidth > 0)
            {
                resized = true;
                listOfColumns.Remove(firstColumn);

                foreach (var column in processedColumns)
                {
                    if (!listOfColumns.Contains(column))
                    {
                        width += column.ActualWidth;
                        listOfColumns.Add(column);
                    }
                }

                processedColumns.Clear();
                remainingWidth += width;
            }

            remainingWidth -= actualWidth;

            if (!resized)
            {
                listOfColumns.Remove(firstColumn);
                if (!processedColumns.Contains(firstColumn))
                    processedColumns.Add(firstColumn);
            }
        }
    }

    protected override Size MeasureText(Size rectangle, string displayText, GridColumn column, object? record, GridQueryBounds queryBounds)
    {
        if (queryBounds == GridQueryBounds.Height)
        {
            DataGrid.GridColumnSizer.Margin = new Thickness(3, 1, 3, 1);
        }
        else if (queryBounds == GridQueryBounds.Width)
        {
            DataGrid.GridColumnSizer.Margin = new Thickness(5, 1, 5, 1);
        }

        return base.MeasureText(rectangle, displayText, column, record, queryBounds);
    }
}
