// Stand-in for Syncfusion.SfGrid.WPF's cell renderers and drop-down editor (package not served: paid
// licence). Plain stand-ins: the renderers set up the editors they are handed; the grid draws no cells.
using System.Collections;
using System.Linq;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.ScrollAxis;
using Syncfusion.Windows.Tools.Controls;

namespace Syncfusion.UI.Xaml.Grid
{
    /// <summary>A drop-down whose popup lists the items in columns; typing filters by SearchText.</summary>
    public class SfMultiColumnDropDownControl : Control
    {
        /// <summary>
        /// Editor is null until it is set, and SearchText then gives an empty string.
        /// </summary>
        public TextBox Editor { get; set; }
        public IEnumerable ItemsSource { get; set; }
        public object SelectedItem { get; set; }
        public object SelectedValue { get; set; }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public Columns Columns { get; set; } = new Columns();
        public string SearchText => Editor?.Text ?? "";
    }
}

namespace Syncfusion.UI.Xaml.Grid.Cells
{
    public abstract class GridCellRendererBase
    {
        public SfDataGrid DataGrid { get; set; }
        public RowColumnIndex CurrentCellIndex { get; set; } = RowColumnIndex.Empty;
        public object CurrentCellRendererElement { get; set; }
        public bool HasCurrentCellState => CurrentCellRendererElement != null;
    }

    public abstract class GridVirtualizingCellRenderer<TDisplayElement, TEditElement> : GridCellRendererBase
        where TEditElement : Control
    {
        protected abstract TEditElement OnCreateEditUIElement();

        public virtual void OnInitializeEditElement(DataColumnBase dataColumn, TEditElement uiElement, object dataContext) { }

        protected virtual void InitializeCellStyle(DataColumnBase dataColumn, object record) { }
    }

    public class GridCellMultiColumnDropDownRenderer : GridVirtualizingCellRenderer<TextBlock, SfMultiColumnDropDownControl>
    {
        protected override SfMultiColumnDropDownControl OnCreateEditUIElement() => new SfMultiColumnDropDownControl();

        public override void OnInitializeEditElement(DataColumnBase dataColumn, SfMultiColumnDropDownControl uiElement, object dataContext)
        {
            if (dataColumn.GridColumn is GridMultiColumnDropDownList column)
            {
                uiElement.ItemsSource = column.ItemsSourceSelector?.GetItemsSource(dataContext, DataGrid?.DataContext) ?? column.ItemsSource;
                uiElement.DisplayMember = column.DisplayMember;
                uiElement.ValueMember = column.ValueMember;
                uiElement.Columns = column.Columns;
            }
        }
    }
}

namespace Syncfusion.UI.Xaml.Grid.RowFilter
{
    public class FilterRowElement
    {
        public object ActualValue { get; set; }
        public string DisplayText { get; set; }
        public override string ToString() => DisplayText;
    }

    public abstract class GridFilterRowCellRenderer : Syncfusion.UI.Xaml.Grid.Cells.GridCellRendererBase { }

    /// <summary>The filter row's multi-select combo box: one element per distinct value in the column.</summary>
    public class GridFilterRowMultiSelectRenderer : GridFilterRowCellRenderer
    {
        protected virtual void InitializeEditBinding(ComboBoxAdv uiElement, DataColumnBase dataColumn)
        {
            var view = DataGrid?.View;
            if (uiElement == null || view == null || dataColumn?.GridColumn == null) return;
            uiElement.ItemsSource = view.Records
                .Select(r => Syncfusion.Data.PropertyValueReader.GetValue(r.Data, dataColumn.GridColumn.MappingName))
                .Distinct()
                .Select(v => new FilterRowElement { ActualValue = v, DisplayText = v?.ToString() ?? "" })
                .ToList();
        }

        /// <summary>
        /// Empty in this stub, so picking values in the filter row's combo box filters no records;
        /// in the library, a change of selection applies the chosen values as the column's filter.
        /// </summary>
        protected virtual void OnComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e) { }

    }
}
