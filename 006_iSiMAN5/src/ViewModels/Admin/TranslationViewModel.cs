/*
 * Shows every translation key in a grid, with one text column per culture, and writes each edited
 * or deleted row back to the localization provider. Init loads the table from
 * LocalizationHelper.Provider off the UI thread, builds the columns and hooks the table's row
 * events to DataChanged, which updates and saves the provider on every change. OpenSettings feeds
 * the language columns into the settings dialog and rebuilds their order and visibility through
 * OrderColumns, which Init also uses. The stored order and the instant-update flag live in
 * Program.Settings. Export and Import go through file dialogs, and a ProviderReset event replaces
 * the table with a fresh one.
 */
using Caliburn.Micro;
using iSiMAN5.App.Controls.Menu;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.Views.Admin;
using MahApps.Metro.IconPacks;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using Syncfusion.UI.Xaml.Grid;
using System.Globalization;
using CalroNia.Wpf.Extensions;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using Syncfusion.UI.Xaml.Grid.Converter;
using System.IO;
using System;
using iSiMAN5.App;
using iSiMAN5.App.Controls;

namespace iSiMAN5.ViewModels.Admin
{
    class TranslationViewModel : MainWindowContentViewModelBase, Caliburn.Micro.IViewAware
    {
        /// <summary>
        /// Name of the data column that holds the translation key; every other column name is
        /// treated as a culture name and handed to CultureInfo.
        /// </summary>
        private const string KEY_COLUMN_NAME = "key";

        /// <summary>
        /// Kept so OpenSettings can show or hide it later; its visibility always follows
        /// TranslationManagerInstantUpdates.
        /// </summary>
        private readonly MenuItem _updateMenuItem;
        private DataTable _data;

        private ObservableCollection<GridColumn> _columns = new ObservableCollection<GridColumn>();

        /// <summary>
        /// Set only by AttachView; Excel export and Dispose need it to be a TranslationView, and
        /// both skip their grid work while it is null.
        /// </summary>
        protected TranslationView _view;


        public TranslationViewModel()
            : base(null)
        {
            this.MenuItems.Add(LocalizationHelper.Localize(new MenuItem
            {
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Export },
                Action = () => { this.Export(); }
            }, "ExportTranslation"));

            this.MenuItems.Add(LocalizationHelper.Localize(new MenuItem
            {
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Import },
                Action = () => { this.Import(); }
            }, "ImportTranslation"));

            this.MenuItems.Add(LocalizationHelper.Localize(new MenuItem
            {
                Icon = new PackIconOcticons { Kind = PackIconOcticonsKind.Gear },
                Action = () => { this.OpenSettings(); }
            }, "TranslationManagerSettings"));

            this._updateMenuItem = LocalizationHelper.Localize(new MenuItem
            {
                Icon = new PackIconCodicons { Kind = PackIconCodiconsKind.Clippy },
                Action = () => { this.Update(); },
                IsHidden = Program.Settings.TranslationManagerInstantUpdates
            }, "TranslationManagerUpdate");

            this.MenuItems.Add(this._updateMenuItem);

            LocalizationHelper.Localize(this, "TranslationManager");
        }

        public override bool IsMenuVisible => true;

        public DataTable Data
        {
            get { return this._data; }
            private set
            {
                if (object.Equals(this._data, value))
                {
                    return;
                }

                this._data = value;
                this.OnPropertyChanged(nameof(this.Data));
            }
        }

        public ObservableCollection<GridColumn> Columns
        {
            get { return this._columns; }
            private set
            {
                if (object.Equals(this.Columns, value))
                {
                    return;
                }

                this._columns = value;
                this.OnPropertyChanged(nameof(this.Columns));
            }
        }

        public void AttachView(object view, object context = null)
        {
            // A view of any other type leaves the field null and raises no ViewAttached.
            this._view = view as TranslationView;

            if (this._view != null)
            {
                this.ViewAttached?.Invoke(this, new ViewAttachedEventArgs() { Context = context, View = view });
            }
        }

        public object GetView(object context = null)
        {
            return this._view;
        }

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        public async void Init()
        {
            this.Loading = true;
            try
            {
                // GetData runs on a worker thread; everything after the await, including building
                // the grid columns, continues on the calling context.
                DataTable data = await Task.Run(() => LocalizationHelper.Provider.GetData());

                List<GridColumn> columns = new List<GridColumn>();
                GridColumn keyColumn = null;

                foreach (DataColumn dataColumn in data.Columns)
                {
                    // The key column is built separately, read-only and with a localized header,
                    // so it can be placed first after the language columns are sorted.
                    if (dataColumn.ColumnName == KEY_COLUMN_NAME)
                    {
                        keyColumn = LocalizationHelper.Localize(new GridTextColumn() { MappingName = dataColumn.ColumnName, FilterRowCondition = FilterRowCondition.Contains, ImmediateUpdateColumnFilter = true, AllowEditing = false, MinimumWidth = 300, TextWrapping = TextWrapping.Wrap}, "TranslationKey", "HeaderText");
                        continue;
                    }

                    // Throws CultureNotFoundException for a column name that is not a known
                    // culture, which sends the whole load into the catch below; the header text is
                    // the culture's NativeName passed through FirstUpper.
                    CultureInfo ci = new CultureInfo(dataColumn.ColumnName);

                    columns.Add(new GridTextColumn()
                    {
                        HeaderText = ci.NativeName.FirstUpper(),
                        MappingName = dataColumn.ColumnName,
                        FilterRowCondition = FilterRowCondition.Contains,
                        MinimumWidth = 300,
                        MaximumWidth = 600,
                        TextWrapping = TextWrapping.Wrap,
                        ImmediateUpdateColumnFilter = true
                    });
                }

                // Sorting and the saved order are applied before the key column is inserted, so
                // the key always stays the first column and the saved settings never hide it.
                this.OrderColumns(columns);

                if (keyColumn != null)
                {
                    columns.Insert(0, keyColumn);
                }

                this.Columns = columns.ToObservableCollection();

                // Hooked before Data is assigned, so every edit the grid commits to this table
                // reaches DataChanged.
                data.RowChanged += this.DataChanged;
                data.RowDeleted += this.DataChanged;

                this.Data = data;

                LocalizationHelper.ProviderReset += this.LocalizationHelper_ProviderReset;
            }
            catch (System.Exception exc)
            {
                Log.Error(exc);
                await this.ShowErrorDialog(exc.Message);
            }

            this.Loading = false;
        }

        /// <summary>
        /// Only key edits are checked. The table is searched for rows that already hold the new
        /// key, and one match is allowed only when it is the edited row itself. For example,
        /// renaming a row to a key that another row uses gives one match that is not the current
        /// row, so the edit is rejected with the localized uniqueness message.
        /// </summary>
        public void ValidateCell(CurrentCellValidatingEventArgs e)
        {
            if (e.Column.MappingName == KEY_COLUMN_NAME)
            {
                List<DataRow> existing = this.Data.AsEnumerable().Where(x => x.Field<string>(KEY_COLUMN_NAME) == e.NewValue.ToString()).ToList();

                DataRow current = ((System.Data.DataRowView)e.RowData).Row;
                
                if (existing.Count > 1 || (existing.Count == 1 && existing[0] != current))
                {
                    e.IsValid = false;
                    e.ErrorMessage = LocalizationHelper.GetLocalized("Messages.Unique");
                }
            }
        }

        public async void Export()
        {
            try
            {
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog() { Filter = $"{LocalizationHelper.GetLocalized("XmlFile")}|*.xml|{LocalizationHelper.GetLocalized("ExcelFile")}|*.xlsx", FileName = "localization.xml" };
                bool? result = dialog.ShowDialog();
                if (result == true)
                {
                    var pd = await this.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ExportingData"));
                    try
                    {
                    await Task.Run(() =>
                    {
                        // The lower-cased extension chooses the format, so FILE.XLSX also goes to
                        // Excel; any other extension writes nothing.
                        string ext = System.IO.Path.GetExtension(dialog.FileName).ToLower();

                        switch (ext)
                        {
                            case ".xml":
                                LocalizationHelper.Provider.Save(dialog.FileName);
                                Program.MainWindowViewModel.Notify(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));
                                break;

                            case ".xlsx":
                                if (this._view != null)
                                {
                                    Syncfusion.XlsIO.ExcelEngine engine = null;

                                    // The grid belongs to the UI thread, so the export is built
                                    // there and the engine is handed back through the captured
                                    // variable; hidden columns are excluded so the sheet matches
                                    // the visible columns.
                                    Execute.OnUIThread(() =>
                                    {
                                        List<string> exColumns = this.Columns.Where(x => x.IsHidden).Select(x => x.MappingName).ToList();
                                        ExcelExportingOptions options = new ExcelExportingOptions() { ExportMode = ExportMode.Text, ExcludeColumns = exColumns };
                                        engine = this._view.Grid.ExportToExcel(this._view.Grid.View, options);
                                    });


                                    using (engine)
                                    if (engine != null)
                                    {
                                        if (engine.Excel.Workbooks.Count > 0)
                                        {
                                            if (engine.Excel.Workbooks[0].Worksheets.Count > 0)
                                            {
                                                Syncfusion.XlsIO.IWorkbook workbook = engine.Excel.Workbooks[0];
                                                workbook.Worksheets[0].UsedRange.RowHeight = 15;

                                                workbook.SaveAs(dialog.FileName);

                                                // The dialog and the process start run on the UI
                                                // thread; once the message is closed, the saved file
                                                // is opened with its associated program if it
                                                // exists.
                                                Execute.OnUIThread(async () =>
                                                {
                                                    await this.ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));

                                                    if (File.Exists(dialog.FileName))
                                                    {
                                                        System.Diagnostics.Process.Start(dialog.FileName);
                                                    }
                                                });
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    });
                    }
                    finally
                    {
                        pd.CloseDialog(null);
                    }
                }
            }
            catch (System.Exception exc)
            {
                Log.Error(exc);
                await this.ShowErrorDialog(exc.Message);
            }
        }

        public async void Import()
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog() { Filter = $"{LocalizationHelper.GetLocalized("XmlFile")}|*.xml" };

                bool? result = dialog.ShowDialog();
                if (result == true)
                {
                    var pd = await this.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ImportingData"));
                    try
                    {
                    await Task.Run(() =>
                    {
                        if (System.IO.File.Exists(dialog.FileName))
                        {
                            // The file is loaded into a new DataTableLocalizationProvider stamped
                            // with the current time and handed to UpdateProvider; the result only
                            // decides whether the import is logged, and the success notification
                            // follows whenever the file exists.
                            if (LocalizationHelper.UpdateProvider(new DataTableLocalizationProvider(dialog.FileName) { LastChangeDate = System.DateTime.Now }))
                            {
                                Log.Info("Localization imported.");
                            }


                            Program.MainWindowViewModel.Notify(LocalizationHelper.GetLocalized("Messages.ImportSuccessfull"));
                        }
                    });
                    }
                    finally
                    {
                        pd.CloseDialog(null);
                    }
                }
            }
            catch (System.Exception exc)
            {
                Log.Error(exc);
                await this.ShowErrorDialog(exc.Message);
            }
        }

        public async void OpenSettings()
        {
            try
            {
                // The key column is left out of the dialog, so only language columns can be
                // reordered or hidden; it is put back at the front afterwards.
                List<GridColumn> columns = this.Columns.ToList();
                GridColumn keyColumn = columns.FirstOrDefault(x => x.MappingName == KEY_COLUMN_NAME);
                if (keyColumn != null)
                {
                    columns.Remove(keyColumn);
                }

                // Each item carries the header as its text and the mapping name as its value, and
                // it starts checked when the column is visible; the dialog reorders and rechecks
                // these same objects.
                ObservableCollection<ListBoxTextItem<string>> items = columns.Select(x => new ListBoxTextItem<string>(x.HeaderText, x.MappingName) { IsChecked = !x.IsHidden }).ToObservableCollection();

                TranslationSettingsViewModel vm = new TranslationSettingsViewModel(items);

                DialogResult result = await this.ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    // The saved order keeps only checked columns, in the order the dialog left
                    // them. For example, items de, en, fr with en moved up and fr unchecked store
                    // en, de; OrderColumns then shows en and de and hides fr at the end.
                    Program.Settings.TranslationManagerColumnsOrder = items.Where(x => x.IsChecked).Select(x => x.Value).ToList();
                    Program.Settings.TranslationManagerInstantUpdates = vm.InstantUpdates;

                    this._updateMenuItem.IsHidden = vm.InstantUpdates;

                    this.OrderColumns(columns);
                    if (keyColumn != null)
                    {
                        columns.Insert(0, keyColumn);
                    }

                    this.Columns = columns.ToObservableCollection();
                }

            }
            catch (System.Exception exc)
            {
                Log.Error(exc);
                await this.ShowErrorDialog(exc.Message);
            }
        }
        
        /// <summary>
        /// Only resets the provider; any grid reload comes from LocalizationHelper_ProviderReset,
        /// which runs when ProviderReset is raised.
        /// </summary>
        public void Update()
        {
            LocalizationHelper.Provider.Reset();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // The subscription was made in Init; it is removed, and the grid disposed, only
                // when a view was attached.
                if (this._view != null)
                {
                    LocalizationHelper.ProviderReset -= this.LocalizationHelper_ProviderReset;
                    
                    this._view.Grid.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes a committed row back to the provider and saves the whole provider on every
        /// change. For an edit, the key is taken from the Original version when there is one, so a
        /// rename is passed on as both the old and the new key. With columns de and en, renaming Ok
        /// to Okay makes two SetTranslation calls, each with Ok, Okay and that language's text.
        /// </summary>
        private void DataChanged(object sender, DataRowChangeEventArgs e)
        {
            if (e.Action == DataRowAction.Change)
            {
                string originalKey = e.Row.HasVersion(DataRowVersion.Original) ? e.Row.Field<string>(KEY_COLUMN_NAME, DataRowVersion.Original) : e.Row.Field<string>(KEY_COLUMN_NAME);

                foreach (DataColumn dataColumn in e.Row.Table.Columns)
                {
                    if (dataColumn.ColumnName != KEY_COLUMN_NAME)
                    {
                        LocalizationHelper.Provider.SetTranslation(dataColumn.ColumnName, originalKey, e.Row.Field<string>(KEY_COLUMN_NAME), e.Row.Field<string>(dataColumn.ColumnName));
                    }
                }

                LocalizationHelper.Provider.Save();

                // AcceptChanges makes the current values the new Original for the next rename; it
                // raises RowChanged again with action Commit, which neither branch handles, so the
                // handler does not recurse.
                e.Row.AcceptChanges();
            }
            else if (e.Action == DataRowAction.Delete)
            {
                // A deleted row has no Current version, so the key can only be read from Original;
                // AcceptChanges then removes the row from the table.
                LocalizationHelper.Provider.RemoveTranslation(e.Row.Field<string>(KEY_COLUMN_NAME, DataRowVersion.Original));
                LocalizationHelper.Provider.Save();

                e.Row.AcceptChanges();
            }
        }

        private void LocalizationHelper_ProviderReset(object sender, System.EventArgs e)
        {
            // The new table is hooked the same way as in Init before it replaces Data, so edits
            // made after a reset are still saved.
            DataTable data = LocalizationHelper.Provider.GetData();
            data.RowChanged += this.DataChanged;
            data.RowDeleted += this.DataChanged;

            this.Data = data;
        }

        /// <summary>
        /// Sorts the columns by header text with NaturalComparer. If an order is saved, it then
        /// shows exactly the listed columns and moves them to the front in the saved order, leaving
        /// the rest hidden after them in sorted order. Names in the saved order that match no
        /// column are skipped and take no position. Without a saved order only the sort is applied,
        /// and visibility stays as it is.
        /// </summary>
        private void OrderColumns(List<GridColumn> columns)
        {
            NaturalComparer<GridColumn> comparer = new NaturalComparer<GridColumn>(x => x.HeaderText);
            columns.Sort(comparer);

            if (Program.Settings.TranslationManagerColumnsOrder != null)
            {
                foreach (GridColumn column in columns)
                {
                    if (Program.Settings.TranslationManagerColumnsOrder.Contains(column.MappingName))
                    {
                        column.IsHidden = false;
                    }
                    else
                    {
                        column.IsHidden = true;
                    }
                }

                int index = 0;
                foreach (string mappingName in Program.Settings.TranslationManagerColumnsOrder)
                {
                    GridColumn column = columns.FirstOrDefault(x => x.MappingName == mappingName);
                    if (column != null)
                    {
                        columns.Remove(column);
                        columns.Insert(index++, column);
                    }
                }
            }
        }
    }
}
