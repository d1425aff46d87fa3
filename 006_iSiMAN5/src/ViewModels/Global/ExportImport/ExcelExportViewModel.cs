/*
 * Builds an Excel or CSV export of inventory data from a column picker and one chosen data scope.
 * Init fills the scope options and the column groups once, optionally restoring column order and
 * checks from a table view, and keeps CheckedFieldsCount in step through each group's SetupChanged
 * event. Export asks for a file name and runs DoExport on a worker thread while a progress dialog
 * is shown, then opens the saved file. DoExport queries with both checked and query-only columns,
 * sorts the rows, fills species gaps, shades repeated items, drops the unchecked columns and
 * writes the sheet through XlsIO. Init must run before Export, because both read FieldGroups and
 * SelectedOption.
 */
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.ExportImport;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.ViewModels.InventoryItem.Detail;
using Microsoft.Win32;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Interfaces;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static iSiMAN5.App.ExportImport.DataExport;

namespace iSiMAN5.ViewModels.Global.ExportImport
{
    internal class ExcelExportViewModel : ViewModelBase, IExportTab, IChild<ExportViewModel>
    {
        /// <summary>
        /// Scope sources passed in by the caller; they decide which options Init offers and are
        /// handed unchanged to the data query.
        /// </summary>
        private readonly ProjectDto _project;
        private readonly List<Guid> _levels;
        private readonly Dictionary<string, List<Guid>> _selectedData;
        private readonly Filter _filter;
        private readonly Dictionary<string, List<Guid>> _filteredData;
        /// <summary>
        /// Optional table view whose saved column layout Init copies; when it is null the default
        /// grouping stays.
        /// </summary>
        private readonly TableViewModel _tableViewModel;
        /// <summary>
        /// Set at the end of Init so that a repeated Init call keeps the user's choices and does
        /// not subscribe the group handlers twice.
        /// </summary>
        private bool _inited;

        private string title;
        private ExportViewModel parent;
        private List<ListBoxTextItem<ExportOptions>> options;
        private ListBoxTextItem<ExportOptions> selectedOption;
        private ObservableCollection<TableColumnGroup> fieldGroups;
        private int checkedFieldsCount;

        public ExcelExportViewModel(ExportViewModel parent,
            IDatabase database,
            ProjectDto project,
            List<Guid> levels,
            Dictionary<string, List<Guid>> selectedData,
            Filter filter,
            Dictionary<string, List<Guid>> filteredData,
            TableViewModel tableViewModel)
            : base(database)
        {
            Title = LocalizationHelper.GetLocalized("Excel");
            Parent = parent;
            _project = project;
            _levels = levels;
            _selectedData = selectedData;
            _filter = filter;
            _filteredData = filteredData;
            _tableViewModel = tableViewModel;
        }

        public string Title
        {
            get => title;
            private set
            {
                if (string.Equals(title, value, StringComparison.Ordinal)) { return; }
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public ExportViewModel Parent
        {
            get => parent;
            private set
            {
                if (Equals(parent, value)) { return; }
                parent = value;
                OnPropertyChanged(nameof(Parent));
            }
        }

        public List<ListBoxTextItem<ExportOptions>> Options
        {
            get => options;
            set
            {
                if (Equals(Options, value)) { return; }
                options = value;
                OnPropertyChanged(nameof(Options));
            }
        }

        public ListBoxTextItem<ExportOptions> SelectedOption
        {
            get => selectedOption;
            set
            {
                if (Equals(SelectedOption, value)) { return; }
                selectedOption = value;
                // CanExport depends on this property, so bindings to it are told to refresh as
                // well.
                OnPropertyChanged(nameof(CanExport));
                OnPropertyChanged(nameof(SelectedOption));
            }
        }

        public ObservableCollection<TableColumnGroup> FieldGroups
        {
            get => fieldGroups;
            private set
            {
                if (Equals(FieldGroups, value)) { return; }
                fieldGroups = value;
                OnPropertyChanged(nameof(FieldGroups));
            }
        }

        public int CheckedFieldsCount
        {
            get => checkedFieldsCount;
            private set
            {
                if (checkedFieldsCount == value) { return; }
                checkedFieldsCount = value;
                // Raised together with CheckedFieldsCount because CanExport needs at least one
                // checked column.
                OnPropertyChanged(nameof(CanExport));
                OnPropertyChanged(nameof(CheckedFieldsCount));
            }
        }

        public async Task<bool> Export()
        {
            // When CanExport is false the method returns false without showing any dialog.
            if (CanExport)
            {
                try
                {
                    // The filter lists the xlsx, xls and csv choices in that order; DoExport later
                    // picks the save format from the chosen extension, not from the filter index.
                    var dialog = new SaveFileDialog
                    {
                        Filter = $"{LocalizationHelper.GetLocalized("ExcelFile")}|*.xlsx|{LocalizationHelper.GetLocalized("ExcelFile")}|*.xls|{LocalizationHelper.GetLocalized("CsvFile")}|*.csv",
                        FileName = "Export.xlsx"
                    };
                    // Cancelling the dialog skips the export and ends with a false result.
                    if (dialog.ShowDialog() == true)
                    {
                        var pd = await Parent.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ExportingData"));
                        try
                        {
                            // The workbook is built off the UI thread so that the progress dialog
                            // stays responsive; any exception from DoExport comes back through this
                            // await into the catch below.
                            await Task.Run(async () => await DoExport(dialog.FileName));
                        }
                        finally
                        {
                            pd.CloseDialog(null);
                        }

                        await Parent.ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));
                        // Process.Start on a file path opens it in the application registered for
                        // its extension.
                        if (File.Exists(dialog.FileName))
                        {
                            Process.Start(dialog.FileName);
                        }
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and shown to the user, and the method then returns
                    // false.
                    Log.Error(ex);
                    await Parent.ShowErrorDialog(ex.Message);
                }
            }
            return false;
        }

        public bool CanExport => SelectedOption != null && CheckedFieldsCount > 0;

        public async Task Init()
        {
            if (!_inited)
            {
                // The whole-project option is always offered first, so Options is never empty
                // after Init.
                Options = new List<ListBoxTextItem<ExportOptions>>
                {
                    new ListBoxTextItem<ExportOptions>
                    {
                        Value = ExportOptions.Project, Text = LocalizationHelper.GetLocalized("ExportProject"), ToolTip = LocalizationHelper.GetLocalized("ExcelExportToolTip.Project")
                    }
                };

                if (_levels != null && _levels.Count > 0)
                {
                    Options.Add(new ListBoxTextItem<ExportOptions>
                    {
                        Value = ExportOptions.Levels, Text = LocalizationHelper.GetLocalized("ExportLevels"), ToolTip = LocalizationHelper.GetLocalized("ExcelExportToolTip.Levels")
                    });
                }

                if (_selectedData != null && _selectedData.Count > 0)
                {
                    Options.Add(new ListBoxTextItem<ExportOptions>
                    {
                        Value = ExportOptions.Selected, Text = LocalizationHelper.GetLocalized("ExportSelected"), ToolTip = LocalizationHelper.GetLocalized("ExcelExportToolTip.Selected")
                    });
                }

                // The filtered option is offered when a filter is active or filtered data was
                // passed, and it then becomes the default choice.
                if ((_filter != null && _filter.IsFilterSet) || (_filteredData != null && _filteredData.Count > 0))
                {
                    var filteredOption = new ListBoxTextItem<ExportOptions>
                    {
                        Value = ExportOptions.Filtered, Text = LocalizationHelper.GetLocalized("ExportFiltered"), ToolTip = LocalizationHelper.GetLocalized("ExcelExportToolTip.Filtered")
                    };
                    Options.Add(filteredOption);
                    SelectedOption = filteredOption;
                }
                else
                {
                    // Without a filter the second entry becomes the default; that is Levels when
                    // levels exist, otherwise Selected, and Project when neither was added.
                    SelectedOption = Options.Count > 1
                        ? Options[1]
                        : Options.FirstOrDefault();
                }

                var fieldGroups = TableViewModel.GetColumnGroups(_project, null).ToObservableCollection();
                foreach (var g in fieldGroups)
                {
                    // Each group reports check or order changes here, which keeps
                    // CheckedFieldsCount and CanExport current.
                    g.SetupChanged += GroupSetupChanged;
                }
                FieldGroups = fieldGroups;

                if (_tableViewModel != null)
                {
                    // The table view's column layout replaces the default order and check states
                    // before the first count is taken.
                    LoadFieldSettings(_tableViewModel.GetColumnSettings());
                }

                SetCheckedFieldsCount();

                _inited = true;
            }
        }

        public void CheckAllGroups()
        {
            // Only configurable columns are switched; fixed columns keep their state, and the
            // count follows only when a group raises SetupChanged.
            FieldGroups.SelectMany(x => x.Items)
                .Where(x => x.IsConfigurable)
                .ForEach(x => x.IsEnabled = true);
        }

        public void UnCheckAllGroups()
        {
            FieldGroups.SelectMany(x => x.Items)
                .Where(x => x.IsConfigurable)
                .ForEach(x => x.IsEnabled = false);
        }

        /// <summary>
        /// Rebuilds FieldGroups in the order of the saved settings and moves each saved column into
        /// its group with its saved check state. Groups named in the settings but not present now
        /// are skipped, and present groups missing from the settings are appended at the end in
        /// their old order.
        /// </summary>
        private void LoadFieldSettings(List<ViewGroupSettings> settings)
        {
            if (settings == null) { return; }

            var oldGroups = FieldGroups.ToList();
            var oldItems = oldGroups.SelectMany(x => x.Items.Where(y => y.IsConfigurable)).ToList();

            FieldGroups = new ObservableCollection<TableColumnGroup>();
            foreach (var groupSetup in settings)
            {
                var g = oldGroups.FirstOrDefault(x => x.Id == groupSetup.Id);
                if (g != null)
                {
#pragma warning disable IDE0031 // Použít podmíněný operátor pro null
                    // Non-configurable columns keep the first positions of the group, so restored
                    // configurable columns are inserted right after them, one slot further each
                    // time.
                    int groupIndex = g.Items.Count(x => !x.IsConfigurable);
#pragma warning restore IDE0031 // Použít podmíněný operátor pro null
                    foreach (var itemSetup in groupSetup.Items)
                    {
                        var i = oldItems.FirstOrDefault(x => x.Id == itemSetup.Id);

                        // A saved id with "$" names a level column by depth instead of by level
                        // guid; the text Tail returns after "$" is read as that depth, the
                        // project's level column with that depth supplies the guid, and the id is
                        // rebuilt as the Head part before "_" plus "_" plus that guid.
                        if (i == null && itemSetup.Id.Contains("$"))
                        {
                            int depth = itemSetup.Id.Tail("$").Convert<int>();
                            var level = oldItems
                                .Where(x => x.DatabaseTable == TableColumn.Tables.Level && x.LevelSettings != null && x.LevelSettings.Depth == depth)
                                .Select(x => x.LevelSettings.Guid)
                                .FirstOrDefault();

                            i = oldItems.FirstOrDefault(x => x.Id == itemSetup.Id.Head("_") + "_" + level.ToString());
                        }

                        // Saved columns that no longer match any current column are dropped
                        // without an error.
                        if (i != null)
                        {
                            i.IsEnabled = itemSetup.IsEnabled;
                            g.AddItem(i, groupIndex);
                            groupIndex++;
                        }
                    }
                    FieldGroups.Add(g);
                    oldGroups.Remove(g);
                }
            }
            oldGroups.ForEach(x => FieldGroups.Add(x));
        }

        private void GroupSetupChanged(bool reordered)
        {
            SetCheckedFieldsCount();
        }

        /// <summary>
        /// Columns the user ticked, in group order; DoExport writes header titles in this same
        /// order.
        /// </summary>
        private List<TableColumn> GetCheckedFields()
        {
            return FieldGroups.SelectMany(x => x.Items).Where(x => x.IsEnabled).ToList();
        }

        /// <summary>
        /// Columns the data query needs for selection, whether or not they are shown.
        /// </summary>
        private List<TableColumn> GetQueryFields()
        {
            var queryFields = FieldGroups.SelectMany(x => x.Items).Where(x => x.IsQueryColumn).ToList();
            // Columns with Tables.None never form a group here, so they are never removed by this
            // step.
            foreach (var @group in queryFields.Where(x => x.DatabaseTable != TableColumn.Tables.None).GroupBy(x => x.DatabaseTable))
            {
                // Pokud jsou všechny hodnoty v tabulce "required", pak tabulku vyřadíme, protože
                // stačí si načíst vše z Inventory tabulky.
                if (@group.All(x => x.IsAlwaysInResult))
                {
                    queryFields.RemoveAll(x => x.DatabaseTable == @group.Key);
                }
            }
            return queryFields;
        }

        private List<TableColumn> GetResultFields()
        {
            // Everything the query must return: query columns plus checked columns, so hidden
            // query columns can still be used for sorting and filling before they are dropped.
            var resultFields = FieldGroups.SelectMany(x => x.Items).Where(x => x.IsQueryColumn || x.IsEnabled).ToList();
            foreach (var @group in resultFields.Where(x => x.DatabaseTable != TableColumn.Tables.None).GroupBy(x => x.DatabaseTable))
            {
                // Pokud jsou všechny hodnoty v tabulce "required", pak tabulku vyřadíme, protože
                // stačí si načíst vše z Inventory tabulky.
                if (@group.All(x => x.IsAlwaysInResult))
                {
                    resultFields.RemoveAll(x => x.DatabaseTable == @group.Key);
                }
            }
            return resultFields;
        }

        private void SetCheckedFieldsCount()
        {
            CheckedFieldsCount = GetCheckedFields().Count;
        }

        private async Task DoExport(string filename)
        {
            var checkedColumns = GetCheckedFields();
            var resultColumns = GetResultFields();
            var queryColumns = GetQueryFields().Cast<IDataItem>().ToList();

            // The query receives the result columns and, separately, the query columns; only its
            // first table is used below.
            var data = await iSiMAN5.App.ExportImport.DataExport.GetExportData(Database,
                SelectedOption.Value,
                _project, _levels,
                _selectedData,
                _filter,
                _filteredData,
                resultColumns.Cast<IDataItem>().ToList(),
                queryColumns: queryColumns, joined: true);
            var exportData = data.Tables[0];

            if (exportData.Rows.Count > 0)
            {
                // Sort keys are the level name columns from shallowest to deepest, then item
                // number, then item guid; for two levels the sort string is "Level_Name_<guid0>
                // ASC,Level_Name_<guid1> ASC,InventoryItem_Number ASC,InventoryItem_Guid ASC".
                // Level columns absent from the result are left out.
                var sortColumns = _project.LevelSettings
                    .OrderBy(x => x.Depth)
                    .Select(x => "Level_Name_" + x.Guid.ToString())
                    .Where(x => exportData.Columns.Contains(x))
                    .ToList();
                sortColumns.Add("InventoryItem_Number");
                sortColumns.Add("InventoryItem_Guid");
                exportData.DefaultView.Sort = string.Join(",", sortColumns.Select(x => x + " ASC"));
                // Rows are copied from the sorted view into a new table, because the loop below
                // and the sheet import read table order, not view order.
                exportData = exportData.DefaultView.ToTable();
            }

            List<int> highlightedRows = new List<int>();
            // Sheet rows start at 2 because row 1 holds the headers; for item guids A, A, B in
            // rows 2, 3 and 4, only row 3 is shaded.
            int row = 2;
            Guid lastInventoryItemGuid = Guid.Empty;
            foreach (DataRow tableRow in exportData.Rows)
            {
                var iguid = (Guid)tableRow["InventoryItem_Guid"];
                // Sorting by guid last puts rows of the same item next to each other, so comparing
                // with the previous row is enough to find repeats.
                if (iguid == lastInventoryItemGuid)
                {
                    highlightedRows.Add(row);
                }
                else
                {
                    lastInventoryItemGuid = iguid;
                }
                row++;

                // For rows without a species, the item type value is written into each species
                // column that is present, so those cells are not empty.
                if (exportData.Columns.Contains("InventoryItem_Type") && exportData.Columns.Contains("InventoryItem_PlantSpeciesGuid") && tableRow["InventoryItem_PlantSpeciesGuid"] == DBNull.Value)
                {
                    tableRow["InventoryItem_PlantSpeciesGuid"] = tableRow["InventoryItem_Type"];
                }

                if (exportData.Columns.Contains("InventoryItem_Type") && exportData.Columns.Contains("InventoryItem_PlantSpeciesGuidBotanicalName")
                    && tableRow["InventoryItem_PlantSpeciesGuidBotanicalName"] == DBNull.Value)
                {
                    tableRow["InventoryItem_PlantSpeciesGuidBotanicalName"] = tableRow["InventoryItem_Type"];
                }

                if (exportData.Columns.Contains("InventoryItem_Type") && exportData.Columns.Contains("InventoryItem_PlantSpeciesGuidLocalizedName")
                    && tableRow["InventoryItem_PlantSpeciesGuidLocalizedName"] == DBNull.Value)
                {
                    tableRow["InventoryItem_PlantSpeciesGuidLocalizedName"] = tableRow["InventoryItem_Type"];
                }

            }

            // Query-only columns are removed only now, after they have served the sort and the
            // loop above, leaving exactly the checked columns.
            foreach (var column in resultColumns)
            {
                if (!column.IsEnabled)
                {
                    exportData.Columns.Remove(column.Id);
                }
            }

            using (var excelEngine = new ExcelEngine())
            {
                var app = excelEngine.Excel;
                // Files are created as a 2013 workbook; the xls branch below switches the version
                // just before saving.
                app.DefaultVersion = ExcelVersion.Excel2013;
                var workbook = app.Workbooks.Create(1);
                var worksheet = workbook.Worksheets[0];

                // IncludePatterns is the only part turned on, so the style adds a light green fill
                // and keeps the row's font, borders and formats.
                IStyle style = workbook.Styles.Add("HiglightedStyle");
                {
                    ((IOptimizedUpdate) style).BeginUpdate();
                    style.Color = Color.FromArgb(204, 255, 204);
                    style.IncludeAlignment = false;
                    style.IncludeBorder = false;
                    style.IncludeFont = false;
                    style.IncludeNumberFormat = false;
                    style.IncludePatterns = true;
                    style.IncludeProtection = false;
                    ((IOptimizedUpdate) style).EndUpdate();
                }

                foreach (var rowIndex in highlightedRows)
                {
                    // Row styles are set before the data is imported, and cover whole sheet rows
                    // rather than only the filled cells.
                    worksheet.SetDefaultRowStyle(rowIndex, style);
                }

                // Imports with column names as the first row, starting at cell 1,1, which the loop
                // below overwrites with the readable titles.
                worksheet.ImportDataTable(exportData, true, 1, 1, true);

                int col = 1;
                // Titles are matched to columns only by position, so the remaining table columns
                // must come in the same order as the checked columns.
                foreach (var column in checkedColumns)
                {
                    worksheet[1, col].Text = column.Title;
                    col++;
                }

                // The extension picks the format; any extension other than these three falls
                // through the switch without saving.
                string ext = System.IO.Path.GetExtension(filename).ToLower();
                switch (ext)
                {
                    case ".xlsx":
                        workbook.SaveAs(filename);
                        break;
                    case ".xls":
                        workbook.Version = ExcelVersion.Excel97to2003;
                        workbook.SaveAs(filename);
                        break;
                    case ".csv":
                        // CSV output uses a semicolon as the field separator and keeps only the
                        // values, without the row shading.
                        workbook.SaveAs(filename, ";");
                        break;
                }
            }
        }
    }
}
