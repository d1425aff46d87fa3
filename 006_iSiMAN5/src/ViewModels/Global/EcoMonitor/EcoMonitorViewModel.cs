/*
 * Backs a window that loads inventory items for a chosen scope, turns them into carbon and CO2
 * result rows, and keeps running totals for the rows shown in the grid. The constructor decides
 * which scopes to offer and picks a default. It builds the grid columns and subscribes to its own
 * PropertyChanged, so a new SelectedOption reloads the data, and a newly assigned ResultsView gets
 * the totals hook and the Tag comparer. Init applies the default sort and does the first load.
 * LoadData queries on a background task through GetExportDto and
 * EcoMonitorItem.FromInventoryItems, then assigns Results on the calling context. The species
 * settings dialog and the Excel/CSV export both work from this state, and the settings dialog
 * reloads the data when it is confirmed.
 */
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Syncfusion;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.EcoMonitor;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.App.Model.Settings;
using static iSiMAN5.App.ExportImport.DataExport;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using Microsoft.Win32;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Converter;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.XlsIO;
using System.Diagnostics;
using iSiMAN5.App.Model;
using iSiMAN5.Views.Global.EcoMonitor;

namespace iSiMAN5.ViewModels.Global.EcoMonitor
{
    class EcoMonitorViewModel : WindowViewModelBase
    {
        /// <summary>
        /// Supplies the name used in the title and the LevelSettings list, which drives both the
        /// level columns of the grid and the level-name columns that are queried.
        /// </summary>
        private readonly ProjectDto _project;
        /// <summary>
        /// The four scope inputs below are passed unchanged to GetExportDto, and whether each one
        /// is present decides which scope options are offered.
        /// </summary>
        private readonly List<Guid> _levels;
        private readonly Dictionary<string, List<Guid>> _selectedData;
        private readonly Filter _filter;
        private readonly Dictionary<string, List<Guid>> _filteredData;

        private List<ListBoxTextItem<ExportOptions>> _options = null;
        public List<ListBoxTextItem<ExportOptions>> Options
        {
            get => _options;
            set
            {
                if (Equals(Options, value))
                {
                    return;
                }
                _options = value;
                OnPropertyChanged("Options");
            }
        }

        /// <summary>
        /// Assigning a different value raises PropertyChanged, which the constructor's handler
        /// turns into a LoadData call, so every change of scope reloads the results.
        /// </summary>
        private ListBoxTextItem<ExportOptions> _selectedOption = null;
        public ListBoxTextItem<ExportOptions> SelectedOption
        {
            get => _selectedOption;
            set
            {
                if (Equals(SelectedOption, value))
                {
                    return;
                }
                _selectedOption = value;
                OnPropertyChanged("SelectedOption");
            }
        }

        /// <summary>
        /// Also raises CanExcelExport, because export is allowed only while Results is non-null.
        /// </summary>
        private ObservableCollection<EcoMonitorItem> _results = null;
        public ObservableCollection<EcoMonitorItem> Results
        {
            get => _results;
            set
            {
                if (Equals(Results, value))
                {
                    return;
                }
                _results = value;
                OnPropertyChanged("CanExcelExport");
                OnPropertyChanged("Results");
            }
        }

        private Columns _resultColumns = new Columns();
        public Columns ResultColumns
        {
            get => _resultColumns;
            set
            {
                if (Equals(_resultColumns, value))
                {
                    return;
                }
                _resultColumns = value;
                OnPropertyChanged("ResultColumns");
            }
        }

        /// <summary>
        /// Mapping names of the level columns and the Number column, filled by InitResultColumns
        /// and applied as ascending grid sorts by Init.
        /// </summary>
        private List<string> _sortColumns = null;

        /// <summary>
        /// Assigning a non-null view makes the constructor's handler attach the totals refresh and
        /// the Tag comparer to it.
        /// </summary>
        private ICollectionViewAdv _resultsView = null;
        public ICollectionViewAdv ResultsView
        {
            get => _resultsView;
            set
            {
                if (Equals(_resultsView, value))
                {
                    return;
                }
                _resultsView = value;
                OnPropertyChanged("ResultsView");
            }
        }

        /// <summary>
        /// Null when the window is not an EcoMonitorView, which is why Dispose, Init and
        /// RemoveTableFilters test it first.
        /// </summary>
        public EcoMonitorView View => _window as EcoMonitorView;

        /// <summary>
        /// Null means there is no view or record set, which keeps that case apart from a loaded but
        /// empty result with a count of 0.
        /// </summary>
        private int? _totalRows = null;
        public int? TotalRows
        {
            get => _totalRows;
            private set
            {
                if (TotalRows == value)
                {
                    return;
                }
                _totalRows = value;
                OnPropertyChanged("TotalRows");
            }
        }

        /// <summary>
        /// Rows whose Model is non-null; TotalSkipped is the rest of TotalRows.
        /// </summary>
        private int _totalCalculatedRows = 0;
        public int TotalCalculatedRows
        {
            get => _totalCalculatedRows;
            private set
            {
                if (_totalCalculatedRows == value)
                {
                    return;
                }
                _totalCalculatedRows = value;
                OnPropertyChanged("TotalCalculatedRows");
            }
        }

        private int _totalSkipped = 0;
        public int TotalSkipped
        {
            get => _totalSkipped;
            private set
            {
                if (_totalSkipped == value)
                {
                    return;
                }
                _totalSkipped = value;
                OnPropertyChanged("TotalSkipped");
            }
        }

        /// <summary>
        /// Sum over the view's records, with a null C counted as 0, rounded to 4 decimals by
        /// SetTotals.
        /// </summary>
        private double _totalC = 0;
        public double TotalC
        {
            get => _totalC;
            private set
            {
                if (_totalC == value)
                {
                    return;
                }
                _totalC = value;
                OnPropertyChanged("TotalC");
            }
        }

        private double _totalCO2 = 0;
        public double TotalCO2
        {
            get => _totalCO2;
            private set
            {
                if (_totalCO2 == value)
                {
                    return;
                }
                _totalCO2 = value;
                OnPropertyChanged("TotalCO2");
            }
        }

        /// <summary>
        /// The Project option is always added, so Options is never empty and SelectedOption is
        /// never null after construction. The Levels option needs a non-empty level list, and the
        /// Selected option needs a non-empty selection dictionary.
        /// </summary>
        public EcoMonitorViewModel(IDatabase database, ProjectDto project, List<Guid> levels, Dictionary<string, List<Guid>> selectedData, Filter filter, Dictionary<string, List<Guid>> filteredData)
        {
            _project = project;
            _levels = levels;
            _selectedData = selectedData;
            _filter = filter;
            _filteredData = filteredData;
            Database = database;
            Title = $"{LocalizationHelper.GetLocalized("EcoMonitor")} - {_project.Name}";
            Options = new List<ListBoxTextItem<ExportOptions>>() { new ListBoxTextItem<ExportOptions>() { Value = ExportOptions.Project, Text = LocalizationHelper.GetLocalized("EcoDataProject"), ToolTip = LocalizationHelper.GetLocalized("EcoDataToolTip.Project") } };
            if (_levels != null && _levels.Count > 0)
            {
                Options.Add(new ListBoxTextItem<ExportOptions>() { Value = ExportOptions.Levels, Text = LocalizationHelper.GetLocalized("EcoDataLevels"), ToolTip = LocalizationHelper.GetLocalized("EcoDataToolTip.Levels") });
            }
            if (_selectedData != null && _selectedData.Count > 0)
            {
                Options.Add(new ListBoxTextItem<ExportOptions>() { Value = ExportOptions.Selected, Text = LocalizationHelper.GetLocalized("EcoDataSelected"), ToolTip = LocalizationHelper.GetLocalized("EcoDataToolTip.Selected") });
            }
            // The Filtered option is offered either when a filter is set or when pre-filtered data
            // exists. When it is offered, it becomes the default.
            if ((_filter != null && _filter.IsFilterSet) || (_filteredData != null && _filteredData.Count > 0))
            {
                ListBoxTextItem<ExportOptions> opt = new ListBoxTextItem<ExportOptions>() { Value = ExportOptions.Filtered, Text = LocalizationHelper.GetLocalized("EcoDataFiltered"), ToolTip = LocalizationHelper.GetLocalized("EcoDataToolTip.Filtered") };
                Options.Add(opt);
                SelectedOption = opt;
            }
            else
            {
                // Without a filter, the second option is preferred. With levels and a selection,
                // the options are Project, Levels and Selected, and Levels is chosen. With no
                // extra scope, only Project exists and FirstOrDefault picks it.
                SelectedOption = Options.Count > 1 ? Options[1] : Options.FirstOrDefault();
            }

            // Must run after _project is assigned because it reads LevelSettings.
            InitResultColumns();

            // Subscribed only after SelectedOption has been set, so construction alone never loads
            // data; the first load comes from Init. LoadData catches its own exceptions, so this
            // async handler does not throw them.
            PropertyChanged += async (o, e) =>
            {
                if (e.PropertyName == "SelectedOption")
                {
                    await LoadData();
                }
                else if (e.PropertyName == "ResultsView" && ResultsView != null)
                {
                    // Any change to the view's collection, whether from filtering, sorting or a
                    // reload, recomputes the totals.
                    ResultsView.CollectionChanged += (oo, ee) =>
                    {
                        SetTotals();
                    };

                    // Added only when the view has no comparers yet, so a view that is assigned
                    // again does not get a second Tag comparer.
                    if (ResultsView.SortComparers.Count == 0)
                    {
                        ResultsView.SortComparers.Add(new SortComparer()
                        {
                            PropertyName = "Tag",
                            Comparer = new App.Comparers.NaturalComparer<EcoMonitorItem>(
                                x => x.Tag
                            )
                        });
                    }
                }
            };
        }

        /// <summary>
        /// Reloads for the current SelectedOption; LoadData reports its own errors.
        /// </summary>
        public async void Refresh()
        {
            await LoadData();
        }

        /// <summary>
        /// Builds the export from the grid on the calling thread, writes the file on a background
        /// task, then reports the path and opens the file.
        /// </summary>
        public async void ExcelExport()
        {
            // Does nothing while Results is null.
            if (CanExcelExport)
            {
                Action closeProgress = null;
                try
                {
                    SaveFileDialog dialog = new SaveFileDialog
                    {
                        Filter = $"{LocalizationHelper.GetLocalized("ExcelFile")}|*.xlsx|{LocalizationHelper.GetLocalized("ExcelFile")}|*.xls|{LocalizationHelper.GetLocalized("CsvFile")}|*.csv",
                        FileName = "Export.xlsx"
                    };

                    if (dialog.ShowDialog() == true)
                    {
                        var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ExportingData"));
                        closeProgress = () => pd.CloseDialog();

                        ExcelExportingOptions options = new ExcelExportingOptions();
                        // Leaves the checkbox selection column out of the exported sheet.
                        options.ExcludeColumns.Add("SelectorColumn");

                        // The export engine is built from the grid and the current ResultsView
                        // here; only the sizing and saving are moved to the background task.
                        using (var excelEngine = View.ResultsGrid.ExportToExcel(ResultsView, options))
                        await Task.Run(() =>
                        {
                            // When the engine produced no workbook or no worksheet, nothing is
                            // written. The File.Exists check below then decides whether anything
                            // is opened.
                            if (excelEngine.Excel.Workbooks.Count > 0 && excelEngine.Excel.Workbooks[0].Worksheets.Count > 0)
                            {
                                IWorkbook workbook = excelEngine.Excel.Workbooks[0];
                                workbook.Worksheets[0].UsedRange.RowHeight = 15;
                                // The format is chosen from the file name's extension, not from
                                // the dialog's filter index. For example, "data.CSV" lowercases to
                                // ".csv" and is saved with ';' as the separator, while .xlsx and
                                // .xls go through the plain SaveAs.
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

                        // The progress dialog is closed before the information dialog is shown.
                        pd.CloseDialog();
                        closeProgress = null;
                        await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));
                        if (File.Exists(dialog.FileName))
                        {
                            // Opens the saved file with the application the system associates with
                            // its extension.
                            Process.Start(dialog.FileName);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Export failures are logged and shown, and the window stays open.
                    closeProgress?.Invoke();
                    Log.Error(e);
                    await ShowErrorDialog(e.Message);
                }
            }
        }

        public bool CanExcelExport => Results != null;

        /// <summary>
        /// Edits clones of the stored species settings, so cancelling the dialog leaves the program
        /// settings unchanged. On Ok, the stored list is replaced by the dialog's items, and the
        /// data is reloaded so the results use the new settings.
        /// </summary>
        public async void SpeciesSettings()
        {
            try
            {
                List<EcoMonitorSpeciesSettings> selectedItems = App.Program.Settings.EcoMonitorSpeciesSettings.Select(x => x.Clone()).ToList();

                EcoMonitorSpeciesSettingsViewModel vm = new EcoMonitorSpeciesSettingsViewModel(selectedItems);
                var result = await ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    App.Program.Settings.EcoMonitorSpeciesSettings = vm.Items.ToList();
                    await LoadData();
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// The grid is disposed only on an explicit dispose and only when the window is an
        /// EcoMonitorView.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && View != null)
            {
                View.ResultsGrid.Dispose();
            }
        }

        /// <summary>
        /// Adds the level columns and Number as ascending sorts before the first load. Without a
        /// view, the sorting is skipped but the data still loads.
        /// </summary>
        public async void Init()
        {
            if (View != null && _sortColumns != null)
            {
                foreach (string item in _sortColumns)
                {
                    View.ResultsGrid.SortColumnDescriptions.Add(new SortColumnDescription() { ColumnName = item, SortDirection = System.ComponentModel.ListSortDirection.Ascending });
                }
            }
            await LoadData();
    }

        /// <summary>
        /// Errors anywhere in the query or conversion are logged and shown as an error dialog, and
        /// Results then keeps its previous value.
        /// </summary>
        public async Task LoadData()
        {
            Action closeProgress = null;
            try
            {
                var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.EcoMonitorLoading"));
                closeProgress = () => pd.CloseDialog();

                // The task below reassigns this captured variable, and it is read only after the
                // await has completed.
                List<EcoMonitorItem> list = new List<EcoMonitorItem>();
                await Task.Run(async () =>
                {
                    // The fixed inventory-item columns that the result rows are built from, each
                    // marked IsAlwaysInResult.
                    List<IDataItem> iicColumns = new List<IDataItem>()
                    {
                        new TableColumn("Guid", TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true },
                        new TableColumn("RecordState", TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true },
                        new TableColumn("LevelGuid", TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true },
                        new TableColumn("Number", TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true },
                        new TableColumn("Tag", TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true },
                        new TableColumn("Type", TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true },
                        new TableColumn("PlantSpeciesGuid", TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true },
                        new TableColumn("Height", TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true },
                        new TableColumn("StemDiam1", TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true },
                        new TableColumn("StemDiam2", TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true },
                        new TableColumn("StemDiam3", TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true },
                    };
                    // Adds one level-name column per configured level, named by the level's Guid.
                    // The grid's level columns map to Levels[guid].Name with the same Guids.
                    foreach (LevelSettingsDto item in _project.LevelSettings)
                    {
                        iicColumns.Add(new TableColumn($"Name_{item.Guid.ToString()}", TableColumn.Tables.Level, false) { IsAlwaysInResult = true });
                    }
                    // The scope comes from SelectedOption.Value, and the same column list is
                    // passed in both column-list positions.
                    var itemsToDelete = await iSiMAN5.App.ExportImport.DataExport.GetExportDto(Database, SelectedOption.Value, _project, _levels, _selectedData, _filter, _filteredData, iicColumns, iicColumns, false, null);

                    list = EcoMonitorItem.FromInventoryItems(itemsToDelete);
                });
                // Assigned after the await, outside the task, which raises both Results and
                // CanExcelExport.
                Results = list.ToObservableCollection();

                pd.CloseDialog();
            }
            catch (Exception e)
            {
                closeProgress?.Invoke();
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Clears every column filter in the grid; errors are logged and shown.
        /// </summary>
        public async void RemoveTableFilters()
        {
            try
            {
                if (View != null)
                {
                    View.ResultsGrid.ClearFilters();
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Builds the column order: selector, one wrapping text column per level, then Number, Tag,
        /// Type, Genus, botanical name, model name, DC, C and CO2.
        /// </summary>
        private void InitResultColumns()
        {
            ResultColumns = new Columns()
            {
                // checkbox for selection
                new GridCheckBoxSelectorColumn()
                {
                    MappingName = "SelectorColumn",
                    Width = 32,
                },
            };

            _sortColumns = new List<string>();
            foreach (var item in _project.LevelSettings)
            {
                ResultColumns.Add(new GridTextColumn()
                {
                    HeaderText = item.Name,
                    MappingName = $"Levels[{item.Guid.ToString()}].Name",
                    UseBindingValue = true,
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    ImmediateUpdateColumnFilter = true,
                    ColumnSizer = GridLengthUnitType.Star,
                });
            }
            ResultColumns.Add(new GridNumericColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("Nr"),
                MappingName = "Number",
                NumberDecimalDigits = 0,
                ImmediateUpdateColumnFilter = true,
                Width = 100
            });
            // Skip(1) passes over the selector column. At this point the list holds only the level
            // columns and Number, so with two levels the default sort is level 1 name, then level
            // 2 name, then Number.
            foreach (GridColumn item in ResultColumns.Skip(1))
            {
                _sortColumns.Add(item.MappingName);
            }

            ResultColumns.Add(new GridTextColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("Tag"),
                MappingName = "Tag",
                ImmediateUpdateColumnFilter = true,
                Width = 100
            });
            // Source for the Type drop-down, which shows the localized text and stores the enum
            // value.
            List<ListBoxTextItem<InventoryItemTypes>> subPlotTypesItems = new List<ListBoxTextItem<InventoryItemTypes>>();
            ListBoxTextItem<InventoryItemTypes> subPlotTypesItem1 = new ListBoxTextItem<InventoryItemTypes>() { Value = InventoryItemTypes.Tree };
            subPlotTypesItem1.Localize("Tree");
            subPlotTypesItems.Add(subPlotTypesItem1);
            ListBoxTextItem<InventoryItemTypes> subPlotTypesItem2 = new ListBoxTextItem<InventoryItemTypes>() { Value = InventoryItemTypes.TreeGroup };
            subPlotTypesItem2.Localize("TreeGroup");
            subPlotTypesItems.Add(subPlotTypesItem2);
            ListBoxTextItem<InventoryItemTypes> subPlotTypesItem3 = new ListBoxTextItem<InventoryItemTypes>() { Value = InventoryItemTypes.Shrub };
            subPlotTypesItem3.Localize("Shrub");
            subPlotTypesItems.Add(subPlotTypesItem3);
            ListBoxTextItem<InventoryItemTypes> subPlotTypesItem4 = new ListBoxTextItem<InventoryItemTypes>() { Value = InventoryItemTypes.ShrubGroup };
            subPlotTypesItem4.Localize("ShrubGroup");
            subPlotTypesItems.Add(subPlotTypesItem4);

            // Grouping and sorting use the enum value rather than the displayed text, so the order
            // does not change with the language.
            ResultColumns.Add(new GridDropDownColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("InventoryItemType"),
                MappingName = "Type",
                ImmediateUpdateColumnFilter = true,
                ItemsSource = subPlotTypesItems,
                DisplayMember = "Text",
                ValueMember = "Value",
                GroupMode = DataReflectionMode.Value,
                SortMode = DataReflectionMode.Value,
                FilterRowEditorType = TableColumn.FilterEditorTypes.MultiSelectComboBox.ToString(),
                Width = 100
            });
            ResultColumns.Add(new GridTextColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("Genus"),
                MappingName = "Genus",
                ImmediateUpdateColumnFilter = true,
                FilterRowEditorType = TableColumn.FilterEditorTypes.MultiSelectComboBox.ToString(),
                Width = 100
            });
            // Binds through the item's PlantSpeciesDto, and the model column below binds through
            // Model.
            ResultColumns.Add(new GridTextColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("BotanicalName"),
                MappingName = "PlantSpeciesDto.BotanicalName",
                ImmediateUpdateColumnFilter = true,
                FilterRowEditorType = TableColumn.FilterEditorTypes.MultiSelectComboBox.ToString(),
                Width = 200
            });
            ResultColumns.Add(new GridTextColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("Model"),
                MappingName = "Model.Name",
                ImmediateUpdateColumnFilter = true,
                FilterRowEditorType = TableColumn.FilterEditorTypes.MultiSelectComboBox.ToString(),
                Width = 150
            });
            ResultColumns.Add(new GridNumericColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("DC"),
                MappingName = "DC",
                ImmediateUpdateColumnFilter = true,
                Width = 50
            });
            // C and CO2 are shown with 4 decimals, matching the rounding of the totals.
            ResultColumns.Add(new GridNumericColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("C"),
                MappingName = "C",
                ImmediateUpdateColumnFilter = true,
                Width = 100,
                NumberDecimalDigits = 4
            });
            ResultColumns.Add(new GridNumericColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("CO2"),
                MappingName = "CO2",
                ImmediateUpdateColumnFilter = true,
                Width = 100,
                NumberDecimalDigits = 4
            });
        }

        /// <summary>
        /// Totals are computed from ResultsView.Records rather than from Results.
        /// </summary>
        private void SetTotals()
        {
            if (ResultsView != null && ResultsView.Records != null)
            {
                var items = ResultsView.Records.Select(x => x.Data as EcoMonitorItem).ToList();
                TotalRows = items.Count;
                // For example, 10 records of which 7 have a Model give TotalCalculatedRows 7 and
                // TotalSkipped 3.
                TotalCalculatedRows = items.Count(x => x.Model != null);
                TotalSkipped = items.Count - TotalCalculatedRows;
                // For example, C values of 1.23456, null and 2.0 sum to 3.23456 and round to
                // 3.2346.
                TotalC = Math.Round(items.Sum(x => x.C ?? 0), 4);
                TotalCO2 = Math.Round(items.Sum(x => x.CO2 ?? 0), 4);
            }
            else
            {
                // Without a view or records, everything resets, and TotalRows becomes null rather
                // than 0.
                TotalRows = null;
                TotalCalculatedRows = 0;
                TotalSkipped = 0;
                TotalC = 0;
                TotalCO2 = 0;
            }
        }
    }
}
