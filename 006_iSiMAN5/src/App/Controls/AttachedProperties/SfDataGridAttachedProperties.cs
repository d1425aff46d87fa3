/*
 * Adds grid behaviours to SfDataGrid through attached properties. AutoResize measures column
 * widths again whenever records or their values change. EnableAutoRowHeight sizes rows to their
 * content within fixed bounds. BindableColumns fills the grid's columns from a bindable collection
 * and keeps the current sort. EnableMultiline swaps the selection controller so that Shift+Enter
 * and the arrow keys stay inside a cell being edited. The static height buffer and sizing options
 * are shared by every grid that uses auto row height.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;

namespace iSiMAN5.App.Controls.AttachedProperties
{
    internal class SfDataGridAttachedProperties
    {
        public static readonly DependencyProperty AutoResizeProperty =
            DependencyProperty.RegisterAttached("AutoResize", typeof(bool), typeof(SfDataGridAttachedProperties),
                new FrameworkPropertyMetadata(false, OnAutoResizeChanged));

        /// <summary>
        /// Rejects any target other than SfDataGrid with NotSupportedException before anything is
        /// stored.
        /// </summary>
        public static void SetAutoResize(DependencyObject element, object value)
        {
            if (element is SfDataGrid)
                element.SetValue(AutoResizeProperty, value);
            else
                throw new NotSupportedException("This property can be used only with SfDataGrid");
        }

        public static bool GetAutoResize(DependencyObject element)
        {
            return (bool)element.GetValue(AutoResizeProperty);
        }

        private static void OnAutoResizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (!(d is SfDataGrid sfDataGrid)) return;
            if (GetAutoResize(d))
            {
                // The view exists only once ItemsSource is set; without it, wiring waits for
                // ItemsSourceChanged.
                if (sfDataGrid.View != null)
                {
                    ((INotifyCollectionChanged)sfDataGrid.View).CollectionChanged += (co, ce) => Resize(sfDataGrid);
                    sfDataGrid.View.RecordPropertyChanged += (co, ce) => Resize(sfDataGrid);
                    // Sizes the columns at once for the rows already loaded.
                    Resize(sfDataGrid);
                }
                else
                {
                    sfDataGrid.ItemsSourceChanged += SfDataGridItemsSourceChanged;
                }

            }
        }

        private static void SfDataGridItemsSourceChanged(object sender, GridItemsSourceChangedEventArgs e)
        {
            if (sender is SfDataGrid && ((SfDataGrid)sender).View != null)
            {
                ((SfDataGrid)sender).View.Records.CollectionChanged += (co, ce) => Resize((SfDataGrid)sender);
                ((SfDataGrid)sender).View.RecordPropertyChanged +=
                    (co, ce) => Resize((SfDataGrid)sender);
                // Sizes the columns for the records that are present when the view first appears.
                Resize((SfDataGrid)sender);
            }
        }

        /// <summary>
        /// Clears the cached automatic widths of every column before Refresh, so widths are
        /// measured from the current content instead of being reused.
        /// </summary>
        private static void Resize(SfDataGrid sfDataGrid)
        {
            if (!GetAutoResize(sfDataGrid)) return;
           sfDataGrid.GridColumnSizer.ResetAutoCalculationforAllColumns();
            sfDataGrid.GridColumnSizer.Refresh();
        }

        public static readonly DependencyProperty EnableAutoRowHeightProperty =
            DependencyProperty.RegisterAttached("EnableAutoRowHeight", typeof(bool), typeof(SfDataGridAttachedProperties),
                new FrameworkPropertyMetadata(false, AutoRowHeightChanged));

        public static void SetEnableAutoRowHeight(UIElement element, bool value)
        {
            element.SetValue(EnableAutoRowHeightProperty, value);
        }

        public static bool GetEnableAutoRowHeight(UIElement element)
        {
            return (bool)element.GetValue(EnableAutoRowHeightProperty);
        }

        /// <summary>
        /// Receives the height that GetAutoRowHeight computes. QueryRowHeight reads it right after
        /// each call, so one field serves all grids.
        /// </summary>
        private static double _autoHeight = double.NaN;
        private static readonly GridRowSizingOptions _gridRowSizingOptions = new GridRowSizingOptions();

        private static void AutoRowHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (d is SfDataGrid sfDataGrid)
            {
                // Installs ColumnSizerExt unless the grid already has one; QueryRowHeight asks
                // whichever sizer the grid holds for row heights.
                if (!(sfDataGrid.GridColumnSizer is iSiMAN5.App.Controls.Syncfusion.ColumnSizerExt))
                    sfDataGrid.GridColumnSizer = new Controls.Syncfusion.ColumnSizerExt(sfDataGrid);

                // OldValue is a bool and never null, so the handlers are always removed before
                // they are added again, leaving at most one subscription per grid.
                if (args.OldValue != null)
                {
                    sfDataGrid.QueryRowHeight -= QueryRowHeight;
                    sfDataGrid.CurrentCellEndEdit -= CurrentCellEndEdit;
                }

                if (args.NewValue != null && (bool)args.NewValue)
                {
                    sfDataGrid.QueryRowHeight += QueryRowHeight;
                    sfDataGrid.CurrentCellEndEdit += CurrentCellEndEdit;
                }
            }
        }

        /// <summary>
        /// Invalidating the edited row's height makes the grid query it again after its content
        /// changed. InvalidateMeasureInfo then has the visual container lay out its rows again.
        /// </summary>
        private static void CurrentCellEndEdit(object sender, CurrentCellEndEditEventArgs args)
        {
            var grid = sender as SfDataGrid;
            var rowIndex = args.RowColumnIndex.RowIndex;

            (sender as SfDataGrid).InvalidateRowHeight(rowIndex);
            
            var visualContainer = GridHelper.GetVisualContainer(grid);
            visualContainer.InvalidateMeasureInfo();
        }

        private static void QueryRowHeight(object sender, QueryRowHeightEventArgs e)
        {
            var sfDataGrid = sender as SfDataGrid;

            // The header row keeps its default height; every other row asks the sizer for a height
            // based on its content.
            var headerIndex = GridIndexResolver.GetHeaderIndex(sfDataGrid);
            var index = e.RowIndex;

            if (headerIndex != index &&
                sfDataGrid.GridColumnSizer.GetAutoRowHeight(index, _gridRowSizingOptions, out _autoHeight, false))
            {
                // Clamps the measured height between 24 and 300: 12 gives 24, 150 stays 150 and
                // 500 gives 300. A row the sizer cannot measure keeps its default height, because
                // Handled stays false.
                e.Height = Math.Min(300, _autoHeight > 24
                    ? _autoHeight
                    : 24);
                e.Handled = true;
            }
        }

        public static readonly DependencyProperty BindableColumnsProperty =
           DependencyProperty.RegisterAttached("BindableColumns", typeof(ObservableCollection<GridColumn>), typeof(SfDataGridAttachedProperties),
           new FrameworkPropertyMetadata(null, BindableColumnsChanged));

        public static void SetBindableColumns(UIElement element, ObservableCollection<GridColumn> value)
        {
            element.SetValue(BindableColumnsProperty, value);
        }

        public static ObservableCollection<GridColumn> GetBindableColumns(UIElement element)
        {
            return (ObservableCollection<GridColumn>)element.GetValue(BindableColumnsProperty);
        }

        private static readonly DependencyProperty BindableColumnsHandlerProperty =
            DependencyProperty.RegisterAttached("BindableColumnsHandler", typeof(NotifyCollectionChangedEventHandler), typeof(SfDataGridAttachedProperties));

        private static void BindableColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (d is SfDataGrid grid)
            {
                var handler = (NotifyCollectionChangedEventHandler)grid.GetValue(BindableColumnsHandlerProperty);
                if (handler == null)
                {
                    handler = (o, a) => UpdateCollection(grid, o as ObservableCollection<GridColumn>);
                    grid.SetValue(BindableColumnsHandlerProperty, handler);
                }

                if (args.OldValue != null)
                    ((INotifyCollectionChanged)args.OldValue).CollectionChanged -= handler;

                if (args.NewValue != null)
                {
                    // A value of any other collection type leaves the grid's columns as they are.
                    if (!(args.NewValue is ObservableCollection<GridColumn> collection))
                        return;

                    // Copies the columns in at once. After that, every change to the collection
                    // rebuilds all grid columns from scratch.
                    UpdateCollection(grid, collection);
                    collection.CollectionChanged += handler;
                }
                else
                    grid.Columns.Clear();
            }
        }

        private static void UpdateCollection(SfDataGrid grid, ObservableCollection<GridColumn> collection)
        {
            // Copied before Columns.Clear, so the current sort can be applied again once the new
            // columns are in place.
            var sortDescriptions = new List<SortColumnDescription>();

            foreach (var sortColumn in grid.SortColumnDescriptions)
                sortDescriptions.Add(sortColumn);

            grid.Columns.Clear();

            foreach (var col in collection)
                grid.Columns.Add(col);

            //Sorted columns are not restored,  when settings are restored. We preserve them on grid and add them.
            foreach (var sortColumn in sortDescriptions)
            {
                // Each description is added on its own, so one that the grid rejects is skipped
                // without losing the others.
                try
                {
                    grid.SortColumnDescriptions.Add(sortColumn);
                }
                catch (Exception)
                {
                    
                }
            }
        }

        public static readonly DependencyProperty EnableMultilineProperty =
            DependencyProperty.RegisterAttached("EnableMultiline", typeof(bool), typeof(SfDataGridAttachedProperties),
                new FrameworkPropertyMetadata(false, EnableMultilineChanged));

        public static void SetEnableMultiline(UIElement element, bool value)
        {
            element.SetValue(EnableMultilineProperty, value);
        }

        public static bool GetEnableMultiline(UIElement element)
        {
            return (bool)element.GetValue(EnableMultilineProperty);
        }

        private static void EnableMultilineChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (d is SfDataGrid grid)
            {
                // OldValue is a bool and never null, so this runs only when the flag was true
                // before, putting back a GridCellSelectionController.
                if (args.OldValue != null && (bool)args.OldValue)
                    grid.SelectionController = new GridCellSelectionController(grid);

                if (args.NewValue != null && (bool)args.NewValue)
                {
                    // A grid that is not yet initialized gets the controller when its Initialized
                    // event fires; an initialized grid gets it at once.
                    if (!grid.IsInitialized)
                    {
                        grid.Initialized += (o, e) =>
                        {
                            grid.SelectionController = new GridSelectionControllerExt(grid);
                        };
                    }
                    else
                    {
                        grid.SelectionController = new GridSelectionControllerExt(grid);
                    }
                }
            }
        }

        /// <summary>
        /// Integer attached value with a default of 1 and no change callback; it takes effect only
        /// where code calls GetColumnRatio.
        /// </summary>
        public static readonly DependencyProperty ColumnRatioProperty =
            DependencyProperty.RegisterAttached("ColumnRatio", typeof(int), typeof(SfDataGridAttachedProperties),
                new PropertyMetadata(1));

        public static int GetColumnRatio(DependencyObject obj)
        {
            return (int)obj.GetValue(ColumnRatioProperty);
        }

        public static void SetColumnRatio(DependencyObject obj, int value)
        {
            obj.SetValue(ColumnRatioProperty, value);
        }

        /// <summary>
        /// Tracks edit state through the grid's begin-edit and end-edit events, so key handling can
        /// tell whether a cell editor is open.
        /// </summary>
        private class GridSelectionControllerExt : GridSelectionController
        {
            private bool editing;

            public GridSelectionControllerExt(SfDataGrid dataGrid) : base(dataGrid)
            {
                DataGrid.CurrentCellBeginEdit += (sender, e) => editing = true;
                DataGrid.CurrentCellEndEdit += (sender, e) => editing = false;
            }

            protected override void ProcessKeyDown(KeyEventArgs args)
            {
                // While a cell is being edited, Shift+Enter, Up and Down bypass grid navigation
                // and stay unhandled, so the editor receives them, for example to add a line or
                // move between lines. Any other key, and these keys outside editing, go through
                // normal grid handling.
                if (((args.Key == Key.Return && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) ||
                     args.Key == Key.Up || args.Key == Key.Down) && editing)
                {
                    args.Handled = false;
                    return;
                }

                base.ProcessKeyDown(args);
            }
        }
    }
}
