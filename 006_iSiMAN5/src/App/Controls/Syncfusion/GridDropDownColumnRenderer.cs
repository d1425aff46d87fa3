/*
 * Cell renderer for GridDropDownColumn that creates GridDropDownControl editors and lets typed
 * text become a list entry. When a cell is styled or an editor opens, it reads the row's current
 * value and passes it to the column's AddItemIfMissing callback. The value is read through a
 * dictionary indexer when the mapping name has one. In Options and EnterCustom modes, a
 * UdfOptionItem list is narrowed to its non-temporary items plus the current value's item.
 */
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Cells;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.App.Controls.Syncfusion;

internal class GridDropDownColumnRenderer : GridCellMultiColumnDropDownRenderer
{
    public GridDropDownColumnRenderer()
    {
    }

    private bool _isStylingCell;

    /// <summary>
    /// Finds the column of the current cell by mapping the cell's column index to the grid's
    /// visible column index.
    /// </summary>
    public GridDropDownColumn? Column => DataGrid.Columns[GridIndexResolver.ResolveToGridVisibleColumnIndex(DataGrid, CurrentCellIndex.ColumnIndex)] as GridDropDownColumn;

    public override void OnInitializeEditElement(DataColumnBase dataColumn, SfMultiColumnDropDownControl uiElement, object dataContext)
    {
        var column = (GridDropDownColumn)dataColumn.GridColumn;

        if (column.EditorMode == GridDropDownColumn.EditorModes.EnterCustom ||
            column.EditorMode == GridDropDownColumn.EditorModes.Options)
        {
            if (column.ItemsSource is IList<UdfOptionItem> items)
            {
                // because this call will show all except custom udf option items, we need to add the data contexts,
                // value to the item source.
                var currentVal = InitCurrentValue(column, dataContext);
                // With items A, B and temporary T, the editor for a row holding T lists A, B and
                // T, while other rows list only A and B. The column's ItemsSource is replaced by
                // that filtered collection.
                column.ItemsSource = items.Where(x => !x.IsTemp || x == currentVal).ToList().ToObservableCollection();
            }
        }

        base.OnInitializeEditElement(dataColumn, uiElement, dataContext);
    }

    protected override SfMultiColumnDropDownControl OnCreateEditUIElement()
    {
        return new GridDropDownControl(this);
    }

    protected override void InitializeCellStyle(DataColumnBase dataColumn, object record)
    {
        base.InitializeCellStyle(dataColumn, record);

        if (dataColumn.GridColumn is not GridDropDownColumn column)
            return;

        _isStylingCell = true;
        try
        {
            InitCurrentValue(column, record);
        }
        finally
        {
            _isStylingCell = false;
        }
    }

    private object? AddItemIfNeeded(string? text, GridDropDownColumn column)
    {
        object? item = null;

        if (column.AddItemIfMissing != null && !string.IsNullOrEmpty(text))
        {
            if (column.ItemsSource is IList list)
            {
                item = column.AddItemIfMissing(text, list);
                if (item != null)
                {
                    // The new item is selected only when a current cell exists, its editor is a
                    // GridDropDownControl, and the call does not come from cell styling.
                    if (HasCurrentCellState && !_isStylingCell)
                    {
                        if (CurrentCellRendererElement is GridDropDownControl editor)
                        {
                            editor.SelectedItem = item;
                        }
                    }
                }
            }
        }

        return item;
    }

    internal void AddItemIfNeeded(string? text)
    {
        AddItemIfNeeded(text, Column!);
    }

    private object? InitCurrentValue(GridDropDownColumn column, object dataContext)
    {
        string? value = null;
        string mappingName = column.MappingName;

        // Mapping names with brackets are read through a dictionary property and a key taken from
        // the name; a missing key or a property that is not a dictionary leaves the value null.
        if (mappingName.Contains("[") && mappingName.Contains("]"))
        {
            var dictProp = mappingName.Head("[");
            var indexer = mappingName.Tail("[").Head("]");
            if (dataContext.GetPropertyValue(dictProp) is IDictionary dict && dict.Contains(indexer))
            {
                value = dict[indexer]?.ToString();
            }
        }
        else
        {
            value = dataContext.GetPropertyValue(mappingName)?.ToString();
        }

        var item = AddItemIfNeeded(value, column);

        return item;
    }
}
