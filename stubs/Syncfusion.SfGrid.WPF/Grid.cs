// Stand-in for Syncfusion.SfGrid.WPF (package not served: paid licence). Plain stand-in: SfDataGrid
// keeps its columns, source, view, selection and handlers with the members the app uses and draws no
// cells; its view (Syncfusion.Data.CollectionViewAdv) holds the records the Excel export writes, taken
// from a list source (a DataTable) through its list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid.RowFilter;
using Syncfusion.UI.Xaml.ScrollAxis;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Grid")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Grid.Cells")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Grid.RowFilter")]

namespace Syncfusion.UI.Xaml.ScrollAxis
{
    public struct RowColumnIndex
    {
        public RowColumnIndex(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
        public static RowColumnIndex Empty => new RowColumnIndex(-1, -1);
    }

    /// <summary>The rows of a grid as lines of a scroll axis; the stand-in shows every line at once.</summary>
    public class ScrollAxisBase
    {
        public int LineCount { get; set; }
        public int ScrollLineIndex { get; set; }
        public int LastBodyVisibleLineIndex => LineCount - 1;
    }
}

namespace Syncfusion.UI.Xaml.Grid
{
    public enum GridLengthUnitType { None, Auto, AutoWithLastColumnFill, AutoLastColumnFill, FitLastColumnFill, SizeToCells, SizeToHeader, Star }
    public enum GridQueryBounds { Height, Width }
    public enum FilterRowCondition { Equals, NotEquals, Contains, DoesNotContain, BeginsWith, EndsWith, LessThan, LessThanOrEqual, GreaterThan, GreaterThanOrEqual, Null, NotNull, Empty, NotEmpty, Before, BeforeOrEqual, After, AfterOrEqual }
    public enum NavigationMode { Cell, Row }

    public interface IItemsSourceSelector
    {
        IEnumerable GetItemsSource(object record, object dataContext);
    }

    public abstract class GridColumnBase : DependencyObject
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register(nameof(Width), typeof(double), typeof(GridColumnBase), new PropertyMetadata(double.NaN));
        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public double ActualWidth { get; internal set; }
        public double MinimumWidth { get; set; } = double.NaN;
        public double MaximumWidth { get; set; } = double.NaN;
        public GridLengthUnitType ColumnSizer { get; set; }
    }

    public abstract class GridColumn : GridColumnBase
    {
        public static readonly DependencyProperty IsHiddenProperty = DependencyProperty.Register(nameof(IsHidden), typeof(bool), typeof(GridColumn));
        public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register(nameof(HeaderText), typeof(string), typeof(GridColumn));

        string _cellType = "TextBlock";

        public string MappingName { get; set; }
        public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
        public bool IsHidden { get => (bool)GetValue(IsHiddenProperty); set => SetValue(IsHiddenProperty, value); }
        public bool AllowEditing { get; set; } = true;
        public bool AllowFiltering { get; set; } = true;
        public bool AllowSorting { get; set; } = true;
        public bool AllowGrouping { get; set; } = true;
        public bool AllowResizing { get; set; } = true;
        public bool AllowDragging { get; set; } = true;
        public bool ImmediateUpdateColumnFilter { get; set; }
        public FilterRowCondition FilterRowCondition { get; set; }
        public string FilterRowEditorType { get; set; } = "TextBox";
        public Visibility FilterRowOptionsVisibility { get; set; } = Visibility.Visible;
        public TextAlignment TextAlignment { get; set; }
        public HorizontalAlignment HorizontalHeaderContentAlignment { get; set; }
        public bool UseBindingValue { get; set; }
        public BindingBase DisplayBinding { get; set; }
        public BindingBase ValueBinding { get; set; }
        public Style CellStyle { get; set; }
        public DataTemplate CellTemplate { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate HeaderToolTipTemplate { get; set; }
        public bool ShowHeaderToolTip { get; set; }
        public bool ShowToolTip { get; set; }
        public DataReflectionMode SortMode { get; set; }
        public DataReflectionMode GroupMode { get; set; }
        public string CellType => _cellType;
        protected void SetCellType(string cellType) => _cellType = cellType;
    }

    public abstract class GridTextColumnBase : GridColumn
    {
        public TextWrapping TextWrapping { get; set; }
    }

    public class GridTextColumn : GridTextColumnBase { }
    public class GridTemplateColumn : GridTextColumnBase { }

    public class GridNumericColumn : GridTextColumnBase
    {
        public int NumberDecimalDigits { get; set; } = 2;
        public bool AllowNullValue { get; set; }
    }

    public class GridDateTimeColumn : GridTextColumnBase
    {
        public Syncfusion.Windows.Shared.DateTimePattern Pattern { get; set; }
        public bool AllowNullValue { get; set; }
    }

    public class GridCheckBoxColumn : GridColumn
    {
        public bool IsThreeState { get; set; }
    }

    public class GridCheckBoxSelectorColumn : GridColumn { }

    public class GridComboBoxColumn : GridColumn
    {
        public IEnumerable ItemsSource { get; set; }
        public string DisplayMemberPath { get; set; }
        public string SelectedValuePath { get; set; }
    }

    public class GridMultiColumnDropDownList : GridColumn
    {
        public GridMultiColumnDropDownList() => SetCellType("MultiColumnDropDown");

        public IEnumerable ItemsSource { get; set; }
        public IItemsSourceSelector ItemsSourceSelector { get; set; }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public bool AutoGenerateColumns { get; set; } = true;
        public bool AllowAutoComplete { get; set; }
        public bool AllowNullInput { get; set; }
        public bool AllowIncrementalFiltering { get; set; }
        public bool AllowSpinOnMouseWheel { get; set; } = true;
        public bool IsAutoPopupSize { get; set; } = true;
        public GridLengthUnitType GridColumnSizer { get; set; }
        public Columns Columns { get; set; } = new Columns();

        /// <summary>Sets the display binding from DisplayMember; the grid calls it when it builds the column.</summary>
        protected virtual void SetDisplayBindingConverter()
        {
            if (DisplayBinding == null && !string.IsNullOrEmpty(MappingName))
                DisplayBinding = new Binding(MappingName);
        }

        internal void InitializeBinding() => SetDisplayBindingConverter();
    }

    public class Columns : ObservableCollection<GridColumn> { }

    public class SortColumnDescription
    {
        public string ColumnName { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    public class SortColumnDescriptions : ObservableCollection<SortColumnDescription> { }

    public class DataColumnBase
    {
        public GridColumn GridColumn { get; set; }
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
    }

    public class CurrentCellManager
    {
        public RowColumnIndex CurrentRowColumnIndex { get; set; } = RowColumnIndex.Empty;
        /// <summary>
        /// Always returns true and does nothing in this stub; in the library it ends editing of the
        /// current cell, commits or drops the edited value, and returns whether editing ended.
        /// </summary>
        public bool EndEdit(bool canCommit = true) => true;
    }

    public class SelectionPropertyChangedHandlerArgs
    {
        public object NewValue { get; set; }
        public object OldValue { get; set; }
        public string PropertyName { get; set; }
    }

    /// <summary>Keeps the current cell and scrolls the grid to the selected row.</summary>
    public class GridSelectionController
    {
        public GridSelectionController(SfDataGrid dataGrid) { DataGrid = dataGrid; }

        public SfDataGrid DataGrid { get; }
        public CurrentCellManager CurrentCellManager { get; } = new CurrentCellManager();

        /// <summary>
        /// Empty in this stub, so keys move neither the current cell nor the selection; the
        /// library's controller handles the navigation keys here.
        /// </summary>
        protected virtual void ProcessKeyDown(KeyEventArgs args) { }

        protected virtual void ProcessSelectedItemChanged(SelectionPropertyChangedHandlerArgs handle)
        {
            int record = DataGrid.View?.Records.IndexOfRecord(handle.NewValue) ?? -1;
            CurrentCellManager.CurrentRowColumnIndex = new RowColumnIndex(record < 0 ? -1 : DataGrid.ResolveToRowIndex(record), 0);
        }

        internal void HandleKeyDown(KeyEventArgs args) => ProcessKeyDown(args);
        internal void HandleSelectedItemChanged(SelectionPropertyChangedHandlerArgs args) => ProcessSelectedItemChanged(args);
    }

    public class GridCellSelectionController : GridSelectionController
    {
        public GridCellSelectionController(SfDataGrid dataGrid) : base(dataGrid) { }
    }

    public class GridRowSizingOptions
    {
        public List<string> ExcludeColumns { get; set; } = new List<string>();
    }

    /// <summary>Works out column widths and row heights from the text the cells show.</summary>
    public class GridColumnSizer
    {
        public GridColumnSizer(SfDataGrid dataGrid) { DataGrid = dataGrid; }

        public SfDataGrid DataGrid { get; }
        public Thickness Margin { get; set; } = new Thickness(3, 1, 3, 1);
        public FontFamily FontFamily { get; set; } = new FontFamily("Segoe UI");
        public double FontSize { get; set; } = 12;

        public void Refresh()
        {
            var columns = DataGrid.Columns.Where(c => !c.IsHidden).ToList();
            foreach (var column in columns.Where(c => !double.IsNaN(c.Width)))
                column.ActualWidth = column.Width;
            var star = columns.Where(c => double.IsNaN(c.Width)).ToList();
            if (star.Count > 0)
                SetStarWidth(Math.Max(0, DataGrid.ActualWidth - columns.Except(star).Sum(c => c.ActualWidth)), star);
        }

        /// <summary>
        /// Does nothing in this stub, where the library clears its stored automatic widths so that
        /// the next Refresh measures them again; Refresh here stores none and reads each column's
        /// Width on every call.
        /// </summary>
        public void ResetAutoCalculationforAllColumns() { }

        public bool GetAutoRowHeight(int rowIndex, GridRowSizingOptions options, out double rowHeight, bool forceUpdate = false)
        {
            rowHeight = 0;
            var record = DataGrid.View?.GetRecordAt(DataGrid.ResolveToRecordIndex(rowIndex))?.Data;
            if (record == null) return false;
            foreach (var column in DataGrid.Columns.Where(c => !c.IsHidden && !(options?.ExcludeColumns.Contains(c.MappingName) ?? false)))
            {
                var text = Convert.ToString(PropertyValueReader.GetValue(record, column.MappingName));
                var width = column.ActualWidth > 0 ? column.ActualWidth : double.PositiveInfinity;
                rowHeight = Math.Max(rowHeight, MeasureText(new Size(width, double.PositiveInfinity), text, column, record, GridQueryBounds.Height).Height);
            }
            return true;
        }

        /// <summary>Shares the remaining width equally between the columns; returns what is given out.</summary>
        protected virtual void SetStarWidth(double remainingColumnWidth, IEnumerable<GridColumn> remainingColumns)
        {
            var list = remainingColumns.ToList();
            foreach (var column in list)
                SetColumnWidth(column, Math.Floor(remainingColumnWidth / list.Count));
        }

        /// <summary>Sets the width within the column's minimum and maximum and returns the width set.</summary>
        protected double SetColumnWidth(GridColumn column, double width)
        {
            if (!double.IsNaN(column.MinimumWidth)) width = Math.Max(width, column.MinimumWidth);
            if (!double.IsNaN(column.MaximumWidth)) width = Math.Min(width, column.MaximumWidth);
            column.ActualWidth = width;
            return width;
        }

        protected virtual Size MeasureText(Size rectangle, string displayText, GridColumn column, object record, GridQueryBounds queryBounds)
        {
            var text = new FormattedText(displayText ?? "", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily.Source), FontSize, Brushes.Black, 1.0);
            if (!double.IsInfinity(rectangle.Width)) text.MaxTextWidth = Math.Max(1, rectangle.Width - Margin.Left - Margin.Right);
            return new Size(text.WidthIncludingTrailingWhitespace + Margin.Left + Margin.Right, text.Height + Margin.Top + Margin.Bottom);
        }
    }

    public interface IPropertyAccessProvider
    {
        object GetValue(object record, string propertyName);
        object GetFormattedValue(object record, string propertyName);
    }

    internal class PropertyAccessProvider : IPropertyAccessProvider
    {
        public object GetValue(object record, string propertyName) => PropertyValueReader.GetValue(record, propertyName);
        public object GetFormattedValue(object record, string propertyName) => Convert.ToString(GetValue(record, propertyName));
    }

    /// <summary>Finds the cells whose text holds the search text.</summary>
    public class SearchHelper
    {
        public SearchHelper(SfDataGrid dataGrid) { DataGrid = dataGrid; }

        public SfDataGrid DataGrid { get; }
        public string SearchText { get; set; } = "";
        public bool AllowCaseSensitiveSearch { get; set; }
        public IPropertyAccessProvider Provider { get; } = new PropertyAccessProvider();

        protected virtual bool MatchSearchText(GridColumn column, object record)
        {
            var text = Provider.GetFormattedValue(record, column.MappingName)?.ToString();
            if (text == null || string.IsNullOrEmpty(SearchText)) return false;
            return text.IndexOf(SearchText, AllowCaseSensitiveSearch ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }

    // Event arguments
    public class GridEventArgs : EventArgs
    {
        public object OriginalSender { get; set; }
    }

    public class GridCancelEventArgs : CancelEventArgs
    {
        public object OriginalSender { get; set; }
    }

    public class CurrentCellBeginEditEventArgs : GridCancelEventArgs
    {
        public RowColumnIndex RowColumnIndex { get; set; }
        public GridColumn Column { get; set; }
    }

    public class CurrentCellEndEditEventArgs : GridEventArgs
    {
        public RowColumnIndex RowColumnIndex { get; set; }
    }

    public class CurrentCellValidatingEventArgs : GridEventArgs
    {
        public GridColumn Column { get; set; }
        public object NewValue { get; set; }
        public object OldValue { get; set; }
        public object RowData { get; set; }
        public bool IsValid { get; set; } = true;
        public string ErrorMessage { get; set; }
    }

    public class CurrentCellValueChangedEventArgs : GridEventArgs
    {
        public RowColumnIndex RowColumnIndex { get; set; }
        public GridColumn Column { get; set; }
        public object Record { get; set; }
    }

    public class RowValidatingEventArgs : GridEventArgs
    {
        public object RowData { get; set; }
        public int RowIndex { get; set; }
        public bool IsValid { get; set; } = true;
        public Dictionary<string, string> ErrorMessages { get; } = new Dictionary<string, string>();
    }

    public class AddNewRowInitiatingEventArgs : GridEventArgs
    {
        public object NewObject { get; set; }
    }

    public class AutoGeneratingColumnArgs : GridCancelEventArgs
    {
        public GridColumn Column { get; set; }
    }

    public class QueryRowHeightEventArgs : GridEventArgs
    {
        public int RowIndex { get; set; }
        public double Height { get; set; }
        public bool Handled { get; set; }
    }

    public class GridItemsSourceChangedEventArgs : GridEventArgs
    {
        public object OldItemsSource { get; set; }
        public object NewItemsSource { get; set; }
        public ICollectionViewAdv OldView { get; set; }
        public ICollectionViewAdv NewView { get; set; }
    }

    public class GridSelectionChangedEventArgs : GridEventArgs
    {
        public IList<object> AddedItems { get; set; } = new List<object>();
        public IList<object> RemovedItems { get; set; } = new List<object>();
    }

    /// <summary>The rows the grid shows: header row, optional filter row, then the records.</summary>
    public class VisualContainer
    {
        internal VisualContainer(SfDataGrid grid) { Grid = grid; }
        internal SfDataGrid Grid { get; }
        /// <summary>
        /// Builds a new axis on each read, with the header lines plus the records as its line
        /// count. Unlike the library's axis it is not kept, so a ScrollLineIndex set on it changes
        /// nothing in the grid. Example: with a top filter row and 10 records, the count is 1 + 1 +
        /// 10 = 12.
        /// </summary>
        public ScrollAxisBase ScrollRows => new ScrollAxisBase { LineCount = Grid.HeaderLineCount + (Grid.View?.Records.Count ?? 0) };

        /// <summary>Row heights are asked for again on the next layout.</summary>
        public void InvalidateMeasureInfo() => Grid.InvalidateMeasure();
    }

    public class SfDataGrid : Control, IDisposable
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(SfDataGrid),
            new PropertyMetadata(null, (d, e) => ((SfDataGrid)d).OnItemsSourceChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(SfDataGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SfDataGrid)d).OnSelectedItemChanged(e)));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(SfDataGrid),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(nameof(Columns), typeof(Columns), typeof(SfDataGrid));
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(nameof(SelectedItems), typeof(ObservableCollection<object>), typeof(SfDataGrid));

        GridSelectionController _selectionController;
        GridColumnSizer _columnSizer;

        public SfDataGrid()
        {
            FilterRowCellRenderers = new FilterRowCellRenderers(this);
            Columns = new Columns();
            SelectedItems = new ObservableCollection<object>();
            Columns.CollectionChanged += (s, e) =>
            {
                foreach (var column in Columns.OfType<GridMultiColumnDropDownList>()) column.InitializeBinding();
            };
            // Comparers and sort columns given to the grid go on to its current view.
            SortComparers.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null && View != null) foreach (SortComparer c in e.NewItems) View.SortComparers.Add(c);
            };
            SortColumnDescriptions.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null && View != null)
                    foreach (SortColumnDescription d in e.NewItems) View.SortDescriptions.Add(new SortDescription(d.ColumnName, d.SortDirection));
            };
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public Columns Columns { get => (Columns)GetValue(ColumnsProperty); set => SetValue(ColumnsProperty, value); }
        public ObservableCollection<object> SelectedItems { get => (ObservableCollection<object>)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public ICollectionViewAdv View { get; private set; }
        public SortColumnDescriptions SortColumnDescriptions { get; } = new SortColumnDescriptions();
        public SortComparers SortComparers { get; } = new SortComparers();
        public FilterRowCellRenderers FilterRowCellRenderers { get; }

        public bool AutoGenerateColumns { get; set; } = true;
        public bool ShowRowHeader { get; set; }
        public FilterRowPosition FilterRowPosition { get; set; }
        public AddNewRowPosition AddNewRowPosition { get; set; }
        public NavigationMode NavigationMode { get; set; }
        public double RowHeight { get; set; } = 24;

        public GridSelectionController SelectionController
        {
            get => _selectionController ?? (_selectionController = new GridSelectionController(this));
            set => _selectionController = value;
        }

        public GridColumnSizer GridColumnSizer
        {
            get => _columnSizer ?? (_columnSizer = new GridColumnSizer(this));
            set => _columnSizer = value;
        }

        /// <summary>Lines above the first record: the header row, and the filter or add-new row when shown at the top.</summary>
        internal int HeaderLineCount => 1 + (FilterRowPosition != FilterRowPosition.None ? 1 : 0) + (AddNewRowPosition == AddNewRowPosition.Top ? 1 : 0);

        public event EventHandler<CurrentCellBeginEditEventArgs> CurrentCellBeginEdit;
        public event EventHandler<CurrentCellEndEditEventArgs> CurrentCellEndEdit;
        public event EventHandler<CurrentCellValidatingEventArgs> CurrentCellValidating;
        public event EventHandler<CurrentCellValueChangedEventArgs> CurrentCellValueChanged;
        public event EventHandler<RowValidatingEventArgs> RowValidating;
        public event EventHandler<AddNewRowInitiatingEventArgs> AddNewRowInitiating;
        public event EventHandler<AutoGeneratingColumnArgs> AutoGeneratingColumn;
        public event EventHandler<QueryRowHeightEventArgs> QueryRowHeight;
        public event EventHandler<GridItemsSourceChangedEventArgs> ItemsSourceChanged;
        public event EventHandler<GridSelectionChangedEventArgs> SelectionChanged;

        void OnItemsSourceChanged(object oldSource, object newSource)
        {
            var oldView = View;
            View = (newSource is IListSource listSource ? listSource.GetList() : newSource) is IEnumerable items ? new CollectionViewAdv(items) : null;
            if (View != null)
            {
                foreach (var comparer in SortComparers) View.SortComparers.Add(comparer);
                foreach (var sort in SortColumnDescriptions) View.SortDescriptions.Add(new SortDescription(sort.ColumnName, sort.SortDirection));
            }
            if (AutoGenerateColumns && Columns.Count == 0 && View != null)
                GenerateColumns();
            ItemsSourceChanged?.Invoke(this, new GridItemsSourceChangedEventArgs { OriginalSender = this, OldItemsSource = oldSource, NewItemsSource = newSource, OldView = oldView, NewView = View });
        }

        void GenerateColumns()
        {
            var first = View.Records.FirstOrDefault()?.Data;
            if (first == null) return;
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(first))
            {
                // Each generated column is a GridTextColumn in this stub, where the library picks
                // numeric, date, check-box and other column types from the property's type. The
                // properties are read from the first record, so an empty source gives no columns.
                var args = new AutoGeneratingColumnArgs { OriginalSender = this, Column = new GridTextColumn { MappingName = property.Name, HeaderText = property.Name } };
                AutoGeneratingColumn?.Invoke(this, args);
                if (!args.Cancel) Columns.Add(args.Column);
            }
        }

        void OnSelectedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            SelectedIndex = View?.Records.IndexOfRecord(e.NewValue) ?? -1;
            SelectionController.HandleSelectedItemChanged(new SelectionPropertyChangedHandlerArgs { NewValue = e.NewValue, OldValue = e.OldValue, PropertyName = nameof(SelectedItem) });
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            SelectionController.HandleKeyDown(e);
            base.OnKeyDown(e);
        }

        /// <summary>Asks QueryRowHeight again for every row.</summary>
        public void InvalidateRowHeight(int rowIndex) => QueryRowHeight?.Invoke(this, new QueryRowHeightEventArgs { OriginalSender = this, RowIndex = rowIndex, Height = RowHeight });

        /// <summary>
        /// Empty in this stub; the library scrolls the grid so the given row and column are in
        /// view.
        /// </summary>
        public void ScrollInView(RowColumnIndex rowColumnIndex) { }

        /// <summary>Drops the record filter, so every source item is shown again.</summary>
        public void ClearFilters()
        {
            if (View == null) return;
            View.Filter = null;
            View.Refresh();
        }

        /// <summary>Selects every record the view shows.</summary>
        public void SelectAll(bool canFocus = true)
        {
            SelectedItems.Clear();
            if (View == null) return;
            foreach (var record in View.Records) SelectedItems.Add(record.Data);
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs { OriginalSender = this, AddedItems = SelectedItems.ToList() });
        }

        public void Dispose()
        {
            View = null;
            SelectedItems.Clear();
        }
    }

    /// <summary>The filter row's editors by editor type name; each renderer added works on this grid.</summary>
    public class FilterRowCellRenderers : Dictionary<string, GridFilterRowCellRenderer>
    {
        readonly SfDataGrid _grid;
        public FilterRowCellRenderers(SfDataGrid grid) { _grid = grid; }

        public new void Add(string editorType, GridFilterRowCellRenderer renderer)
        {
            renderer.DataGrid = _grid;
            base.Add(editorType, renderer);
        }
    }

    public enum FilterRowPosition { None, Top, FixedTop, Bottom, FixedBottom }
    public enum AddNewRowPosition { None, Top, FixedTop, Bottom }

    /// <summary>Turns the grid's row and column indexes into record indexes and back.</summary>
    public static class GridIndexResolver
    {
        public static int GetHeaderIndex(this SfDataGrid grid) => 0;
        public static int ResolveToRecordIndex(this SfDataGrid grid, int rowIndex) => rowIndex - grid.HeaderLineCount;
        public static int ResolveToRowIndex(this SfDataGrid grid, int recordIndex) => recordIndex + grid.HeaderLineCount;
        public static int ResolveToGridVisibleColumnIndex(this SfDataGrid grid, int columnIndex) => columnIndex - (grid.ShowRowHeader ? 1 : 0);
        /// <summary>
        /// Row 1 is taken as the filter row for every position but None, bottom ones included,
        /// which matches HeaderLineCount but not the library, where a bottom filter row follows the
        /// records.
        /// </summary>
        public static bool IsFilterRowIndex(this SfDataGrid grid, int rowIndex) =>
            grid.FilterRowPosition != FilterRowPosition.None && rowIndex == 1;
        public static bool IsAddNewIndex(this SfDataGrid grid, int rowIndex) =>
            grid.AddNewRowPosition == AddNewRowPosition.Top && rowIndex == grid.HeaderLineCount - 1;
    }
}

namespace Syncfusion.UI.Xaml.Grid.Helpers
{
    public static class GridHelper
    {
        /// <summary>
        /// Builds a new container on each call in this stub, where the library gives back the one
        /// container the grid keeps.
        /// </summary>
        public static VisualContainer GetVisualContainer(this SfDataGrid grid) => new VisualContainer(grid);
    }
}
