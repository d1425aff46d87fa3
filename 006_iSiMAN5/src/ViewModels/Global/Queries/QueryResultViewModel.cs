/*
 * Shows the rows of one saved query in a grid and runs the actions built on them. SetResults is
 * where data enters: it keeps the SQL, maps each column name to a member-safe alias, turns the
 * rows into dynamic objects for the grid and drops the inventory-item key column from the table
 * the rest of the code uses. The Data, HasInventoryItemGuid and SelectedRowsCount setters re-raise
 * the Can* properties, so commands follow the current results and selection. Once the view assigns
 * DataGridView, row counts and string sort comparers are attached to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Queries;
using static iSiMAN5.App.Program;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Charts;
using iSiMAN5.ViewModels.Global.Reports;
using iSiMAN5.ViewModels.Project.Detail;
using Korzh.EasyQuery.Db;
using Microsoft.Win32;
using CalroNia.Wpf.Extensions;
using FastReport;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Converter;
using Syncfusion.XlsIO;

namespace iSiMAN5.ViewModels.Global.Queries
{
    public partial class QueryResultViewModel : WindowViewModelBase
    {
        /// <summary>
        /// The query being shown; its Guid locates the stored record that EditTemplate and Chart
        /// write back to.
        /// </summary>
        private readonly QueryDto _query;
        private readonly QueryManagerService _queryManagerService;
        private DataTable data;
        private bool hasInventoryItemGuid;
        private ObservableCollection<object> dynamicData;
        private ObservableCollection<object> selectedRows = new ObservableCollection<object>();
        private int selectedRowsCount;
        private string itemsCount;
        private ICollectionViewAdv dataGridView;
        /// <summary>
        /// Maps each original column name to the alias used as the member name on the dynamic rows
        /// and as the grid column's MappingName; built by GetColumnMapping.
        /// </summary>
        private Dictionary<string, string> columnMapping;
        /// <summary>
        /// SQL of the last successful run, copied by CopySql; cleared when a run fails.
        /// </summary>
        private string _lastSql;
        /// <summary>
        /// Last result as received, failed runs included; ShowMap passes it whole to the project
        /// view.
        /// </summary>
        private QueryResult _queryResult;

        public QueryResultViewModel(IDatabase database, QueryDto query, QueryManagerService queryManagerService)
        {
            Database = database;
            _query = query;
            _queryManagerService = queryManagerService;

            // Falls back to the localized word for a query when the query has no name.
            Title = LocalizationHelper.GetLocalized("QueryResults", _query.Name ?? LocalizationHelper.GetLocalized("Query"));
            // The row counter and comparers can only be attached once the view hands over its
            // collection view; every newly assigned view gets its own handler, and the count is
            // computed at once so it is right before any filter change.
            PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(DataGridView) && DataGridView != null)
                {
                    DataGridView.CollectionChanged += (oo, ee) => { SetDisplayedRowsCount(); };
                    SetDisplayedRowsCount();
                    SetComparers();
                }
            };
            // Keeps the count in step with the selection, so CanShowInventoryItem, which needs
            // exactly one row, is re-evaluated.
            SelectedRows.CollectionChanged += (o, e) => { SelectedRowsCount = SelectedRows.Count; };
        }

        /// <summary>
        /// Changing the table re-raises every command availability that depends on having results,
        /// so the toolbar updates after each SetResults.
        /// </summary>
        private DataTable                      Data           { get => data;           set { if (Equals(data, value)) return; data = value; OnPropertyChanged(nameof(EmptyResult)); OnPropertyChanged(nameof(CanExport)); OnPropertyChanged(nameof(CanCopySql)); OnPropertyChanged(nameof(CanPrint)); OnPropertyChanged(nameof(CanEditTemplate)); OnPropertyChanged(nameof(CanChart)); OnPropertyChanged(nameof(Data)); } }
        /// <summary>
        /// Set while the current result carries the inventory-item key column; both navigation commands depend
        /// on it.
        /// </summary>
        private bool                           HasInventoryItemGuid { get => hasInventoryItemGuid; set { if (hasInventoryItemGuid == value) return; hasInventoryItemGuid = value; OnPropertyChanged(nameof(CanShowInventoryItem)); OnPropertyChanged(nameof(CanShowMap)); OnPropertyChanged(nameof(HasInventoryItemGuid)); } }
        public ObservableCollection<object>    DynamicData    { get => dynamicData;    private set { if (Equals(DynamicData, value)) return; dynamicData = value; OnPropertyChanged(nameof(DynamicData)); } }
        public ObservableCollection<object>    SelectedRows   { get => selectedRows;   set { if (Equals(SelectedRows, value)) return; selectedRows = value; OnPropertyChanged(nameof(SelectedRows)); } }
        private int                            SelectedRowsCount { get => selectedRowsCount; set { if (selectedRowsCount == value) return; selectedRowsCount = value; OnPropertyChanged(nameof(CanShowInventoryItem)); OnPropertyChanged(nameof(SelectedRowsCount)); } }
        public string                          ItemsCount     { get => itemsCount;     private set { if (string.Equals(itemsCount, value)) return; itemsCount = value; OnPropertyChanged(nameof(ItemsCount)); } }
        public ICollectionViewAdv              DataGridView   { get => dataGridView;   set { if (Equals(dataGridView, value)) return; dataGridView = value; OnPropertyChanged(nameof(DataGridView)); } }
        private Dictionary<string, string>     ColumnMapping  { get => columnMapping;  set { if (Equals(ColumnMapping, value)) return; columnMapping = value; OnPropertyChanged(nameof(ColumnMapping)); } }

        public bool EmptyResult => Data == null || Data.Rows.Count == 0;

        /// <summary>
        /// Exports either the grid's current view or only its selected rows; when selected is set
        /// and nothing is selected it returns without showing the save dialog.
        /// </summary>
        public async void Export(SfDataGrid grid, bool selected)
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog { Filter = LocalizationHelper.GetLocalized("ExcelFile") + "|*.xlsx|" + LocalizationHelper.GetLocalized("ExcelFile") + "|*.xls|" + LocalizationHelper.GetLocalized("CsvFile") + "|*.csv", FileName = "Export.xlsx" };

                if (!selected || grid.SelectedItems.Count > 0)
                {
                    if (dialog.ShowDialog() == true)
                    {
                        var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ExportingData"));
                        ExcelEngine excelEngine = null;
                        try
                        {
                        // ExportMode.Value writes the underlying cell values rather than their
                        // displayed text.
                        ExcelExportingOptions options = new ExcelExportingOptions { ExportMode = ExportMode.Value };

                        // The workbook is built on the calling thread because it reads the grid;
                        // only saving runs on the worker thread below.
                        excelEngine = selected ? grid.ExportToExcel(grid.SelectedItems, options) : grid.ExportToExcel(grid.View, options);

                        await Task.Run(() =>
                        {
                            if (excelEngine.Excel.Workbooks.Count > 0 && excelEngine.Excel.Workbooks[0].Worksheets.Count > 0)
                            {
                                IWorkbook workbook = excelEngine.Excel.Workbooks[0];

                                // Forces every used row to a height of 15; an empty sheet is
                                // skipped.
                                if (workbook.Worksheets[0].Rows.Length != 0)
                                {
                                    workbook.Worksheets[0].UsedRange.RowHeight = 15;
                                }

                                // CSV is chosen from the file extension, not from the dialog's
                                // filter index, and is written with a semicolon separator; .xls
                                // and .xlsx both go through SaveAs without one.
                                if (Path.GetExtension(dialog.FileName).ToLower() == ".csv")
                                {
                                    workbook.SaveAs(dialog.FileName, ";");
                                }
                                else
                                {
                                    workbook.SaveAs(dialog.FileName);
                                }
                            }
                        });
                        }
                        finally
                        {
                            excelEngine?.Dispose();
                            pd.CloseDialog();
                        }

                        await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));
                        // Opens the saved file with the program associated with its extension.
                        if (File.Exists(dialog.FileName))
                        {
                            Process.Start(dialog.FileName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        public bool CanExport => !EmptyResult;

        public async void Refresh()
        {
            try
            {
                // Re-runs the same query and replaces everything shown through SetResults; a run
                // whose result is not successful clears the grid instead of throwing.
                SetResults(await _queryManagerService.RunQuery(_query, this, false));
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        public void CopySql()
        {
            if (CanCopySql)
            {
                // _lastSql is set whenever Data is non-null, because SetResults assigns both from
                // the same successful result.
                Clipboard.SetText(_lastSql);
            }
        }

        public bool CanCopySql => Data != null;

        public async void Print()
        {
            try
            {
                if (CanPrint)
                {
                    // Printing needs a report template stored on the query, while EditTemplate is
                    // available as soon as there are results.
                    var report = GetReportTemplate();
                    using (PreviewViewModel pvm = new PreviewViewModel(report))
                    {
                        await pvm.ShowDialogWindow();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        public bool CanPrint => Data != null && !string.IsNullOrEmpty(_query.Report);

        public async void EditTemplate()
        {
            try
            {
                if (CanEditTemplate)
                {
                    var report = GetReportTemplate();
                    using (DesignerViewModel dvm = new DesignerViewModel(report))
                    {
                        await dvm.ShowDialogWindow();
                        // Only a modified template is saved. For a query with a stored record, the
                        // record is reloaded by Guid, its Report replaced and saved, and the query
                        // refreshed from it; a query without one keeps the template in memory
                        // only.
                        if (dvm.Modified)
                        {
                            if (_query.ModelObject != null)
                            {
                                using (var repo = Database.GetRepository())
                                {
                                    var storedQuery = await repo.GetAsync<Data.Models.Query>(_query.Guid);
                                    storedQuery.Report = report.SaveToString();
                                    await repo.SaveAsync();
                                    _query.UpdateModel(storedQuery);
                                }
                            }
                            else
                            {
                                _query.Report = report.SaveToString();
                            }

                            // A template may now exist where there was none, so Print may become
                            // available.
                            OnPropertyChanged(nameof(CanPrint));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        public bool CanEditTemplate => Data != null;

        /// <summary>
        /// A report over a copy of the results, named Data, with the query's stored template when it
        /// has one.
        /// </summary>
        private Report GetReportTemplate()
        {
            Report report = new Report();
            if (!string.IsNullOrEmpty(_query.Report))
            {
                report.LoadFromString(_query.Report);
            }

            DataTable table = Data.Copy();
            table.TableName = "Data";
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(table);
            report.RegisterData(dataSet);
            return report;
        }

        public async void Chart()
        {
            try
            {
                if (CanChart)
                {
                    using (ChartEditViewModel dvm = new ChartEditViewModel(_query, Data))
                    {
                        await dvm.ShowDialogWindow();
                        // The query's current Chart value is copied into the freshly loaded record
                        // and saved; queries without a stored record write nothing.
                        if (dvm.Saved && _query.ModelObject != null)
                        {
                            using (var repo = Database.GetRepository())
                            {
                                var storedQuery = await repo.GetAsync<Data.Models.Query>(_query.Guid);
                                storedQuery.Chart = _query.Chart;
                                await repo.SaveAsync();
                                _query.UpdateModel(storedQuery);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        public bool CanChart => Data != null;

        public async void ShowInventoryItem()
        {
            if (CanShowInventoryItem)
            {
                try
                {
                    // Navigation works only when the query's project is open as a tab; otherwise
                    // nothing happens.
                    ProjectDetailViewModel viewModel = App.Program.MainWindowViewModel.FindProjectTab(_queryManagerService.Project, Database);
                    if (viewModel != null)
                    {
                        // Dynamic rows are read as string-keyed dictionaries; the key column is
                        // still on them because SetResults built them before removing it from the
                        // table. With exactly one row selected, this is that row.
                        IDictionary<string, object> item = SelectedRows.OfType<IDictionary<string, object>>().FirstOrDefault();
                        if (item != null && item.ContainsKey(QueryManagerService.INVENTORY_ITEM_GUID_ALIAS))
                        {
                            object value = item[QueryManagerService.INVENTORY_ITEM_GUID_ALIAS];
                            Guid? guid = null;
                            // The key may arrive as a Guid or as text; text that does not parse as
                            // a Guid leaves guid null and nothing happens.
                            if (value is Guid)
                            {
                                guid = value as Guid?;
                            }
                            else if (value is string && Guid.TryParse(value as string, out Guid tmp))
                            {
                                guid = tmp;
                            }

                            if (guid.HasValue)
                            {
                                // All query windows are closed only when the project view reports
                                // that it showed the item.
                                if (await viewModel.ShowInventoryItem(guid.Value))
                                {
                                    _queryManagerService.CloseAllWindows();
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    await ShowErrorDialog(e.Message);
                }
            }
        }

        public bool CanShowInventoryItem => _queryManagerService.Project != null && HasInventoryItemGuid && SelectedRowsCount == 1;

        public async void ShowMap()
        {
            if (CanShowMap)
            {
                try
                {
                    ProjectDetailViewModel viewModel = App.Program.MainWindowViewModel.FindProjectTab(_queryManagerService.Project, Database);
                    if (viewModel != null)
                    {
                        // As with a single item, windows close only when the project view reports
                        // success.
                        if (await viewModel.ShowMap(_queryResult))
                        {
                            _queryManagerService.CloseAllWindows();
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    await ShowErrorDialog(e.Message);
                }
            }
        }

        public bool CanShowMap => _queryManagerService.Project != null && HasInventoryItemGuid;

        public void SetResults(QueryResult result)
        {
            _queryResult = result;
            HasInventoryItemGuid = false;
            if (result.Success)
            {
                DataTable results = _queryResult.Data;
                _lastSql = _queryResult.Sql;

                ColumnMapping = GetColumnMapping(results);
                // Rows are converted before the key column is removed below, so each dynamic row
                // still carries the inventory-item key for ShowInventoryItem, while the table used
                // for counts, column types, charts and reports no longer has it.
                List<object> source = results.ToDynamic(null, ColumnMapping);
                if (results.Columns.Contains(QueryManagerService.INVENTORY_ITEM_GUID_ALIAS))
                {
                    DataColumn col = results.Columns[QueryManagerService.INVENTORY_ITEM_GUID_ALIAS];
                    // The column has to leave the primary key first, because a DataTable refuses
                    // to remove a column that is part of its primary key.
                    if (results.PrimaryKey.Contains(col))
                    {
                        results.PrimaryKey = results.PrimaryKey.Where(x => x != col).ToArray();
                    }

                    results.Columns.Remove(col);
                    HasInventoryItemGuid = true;
                }

                Data = results;
                DynamicData = new ObservableCollection<object>(source);
            }
            else
            {
                // On failure all result state is cleared, which disables export, copy, print,
                // template editing and charting.
                _lastSql = null;
                ColumnMapping = null;
                DynamicData = null;
                Data = null;
            }
        }

        /// <summary>
        /// Called for each column the grid generates from a dynamic row. MappingName is the alias,
        /// so the original name comes from a reverse lookup in ColumnMapping; a miss yields a
        /// default pair with a null Key and the column stays as generated.
        /// </summary>
        public void AutoGeneratingColumn(AutoGeneratingColumnArgs e)
        {
            var dynamicName = e.Column.MappingName;
            var originalName = ColumnMapping.FirstOrDefault(x => x.Value == dynamicName).Key;
            // The key column is never shown, although every dynamic row carries it.
            if (dynamicName == QueryManagerService.INVENTORY_ITEM_GUID_ALIAS)
            {
                e.Cancel = true;
            }
            else if (originalName != null)
            {
                e.Column.HeaderText = originalName;
                if (e.Column is GridTextColumnBase textColumn)
                {
                    textColumn.TextWrapping = TextWrapping.Wrap;
                }

                // The filter-row editor follows the DataTable column type: DateTime gets a date
                // editor, the listed integer and floating types a numeric one, and anything else
                // keeps the default.
                if (Data != null && Data.Columns.Contains(originalName))
                {
                    var dataType = Data.Columns[originalName].DataType;
                    if (dataType == typeof(DateTime))
                    {
                        e.Column.FilterRowEditorType = "DateTime";
                    }
                    else if (dataType == typeof(decimal) || dataType == typeof(int) || dataType == typeof(short) || dataType == typeof(byte) || dataType == typeof(double) || dataType == typeof(float) || dataType == typeof(long))
                    {
                        e.Column.FilterRowEditorType = "Numeric";
                    }
                }
            }
        }

        /// <summary>
        /// Example: 120 rows with a filter leaving 30 show the ItemsTotalCount text with 30 and
        /// 120; with no filter, or with no rows, only the total is shown.
        /// </summary>
        private void SetDisplayedRowsCount()
        {
            var count = DataGridView?.Records?.Count ?? 0;
            var total = Data?.Rows.Count ?? 0;
            if (total == 0 || count == total)
            {
                ItemsCount = LocalizationHelper.GetLocalized("ItemsCount", total.ToString());
            }
            else
            {
                ItemsCount = LocalizationHelper.GetLocalized("ItemsTotalCount", count.ToString(), total.ToString());
            }
        }

        /// <summary>
        /// Registers a NaturalDynamicItemComparer for every string column, keyed by its alias, so
        /// the grid sorts those columns with it instead of the default comparison.
        /// </summary>
        private void SetComparers()
        {
            if (Data != null && DataGridView != null)
            {
                foreach (DataColumn column in Data.Columns)
                {
                    // Looks up the alias for the original column name; the key column is already
                    // gone from Data, so it never gets a comparer.
                    var name = ColumnMapping.GetValue(column.ColumnName);
                    if (name != null && column.DataType == typeof(string))
                    {
                        DataGridView.SortComparers.Add(new SortComparer { PropertyName = name, Comparer = new NaturalDynamicItemComparer(name) });
                    }
                }
            }
        }

        /// <summary>
        /// Builds aliases usable as member names: the characters in invalid become underscores, and
        /// an alias that clashes with an earlier one gets underscores appended until it is unique.
        /// Example: "Item.Name" becomes "Item_Name"; a later "Item(Name" also becomes "Item_Name",
        /// finds it taken and ends as "Item_Name_".
        /// </summary>
        private Dictionary<string, string> GetColumnMapping(DataTable data)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            var invalid = new[] { '.', '[', ']', '(', ')' };
            foreach (DataColumn col in data.Columns)
            {
                string name = col.ColumnName;
                string alias = name.ReplaceAll(invalid, '_');
                while (map.ContainsValue(alias))
                {
                    alias += "_";
                }

                map.Add(name, alias);
            }

            return map;
        }
    }
}
