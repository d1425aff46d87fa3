/*
 * Backs a window for browsing, editing, importing and exporting a project's lookup tables in a
 * Syncfusion data grid. LoadLookuptables fetches the project through the repository, builds a
 * natural-sorted collection of tables and restores the previous selection. Selecting a table fills
 * GridData and GridColumns through the PropertyChanged handler, and once the view assigns
 * GridView, the table's sort settings are applied to it. Grid events map edits onto model objects
 * and save them, while the import, delete and export commands work on whole files or selected
 * rows. Each save that reports at least one written entry sets ChangesMade; Lookuptables stays
 * null until Init runs the first load.
 */
using ExtendedXmlSerializer;
using ExtendedXmlSerializer.Configuration;
using iSiMAN5.App;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.Views.Project.Detail;
using Microsoft.Win32;
using NaturalSort.Extension;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace iSiMAN5.ViewModels.Project.Detail
{

    public class LookuptableManagerViewModel : WindowViewModelBase
    {
        #region Fields

        private ProjectDto _project;
        /// <summary>
        /// Created once and put back at index 0 of the column list each time a table is selected,
        /// so the check-box selection column always comes first.
        /// </summary>
        private readonly GridColumn _selectorColumn;

        #endregion Fields

        public LookuptableManagerViewModel(IDatabase database, ProjectDto project)
        {
            _selectorColumn = new GridCheckBoxSelectorColumn { MappingName = "SelectorColumn", Width = 32 };
            // Both collections are created before the handlers at the end of the constructor
            // subscribe to them; the count handlers are bound to these instances only.
            SelectedLookuptables = new ObservableCollection<ILookuptable>();
            _selectedItems = new ObservableCollection<object>();
            this.Database = database;
            Title = LocalizationHelper.GetLocalized("LookuptableManager", true);
            _project = project;

            // The view model listens to its own change notifications, so setting
            // SelectedLookuptable or GridView from anywhere runs the grid setup below.
            PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(SelectedLookuptable))
                {
                    // Cleared first so the grid drops the previous table's rows and columns, and
                    // stays empty when the new selection is null.
                    GridData = null;
                    GridColumns = null;

                    if (SelectedLookuptable != null)
                    {
                        GridData = SelectedLookuptable.Data;
                        // ToList copies the table's columns, so inserting the selector column does
                        // not change the table's own Columns collection.
                        var listColumns = SelectedLookuptable.Columns.ToList();
                        listColumns.Insert(0, _selectorColumn);
                        GridColumns = listColumns.ToObservableCollection();
                    }
                }
                if (e.PropertyName == nameof(GridView))
                {
                    if (GridView != null)
                    {
                        if (SelectedLookuptable != null)
                        {
                            if (!string.IsNullOrEmpty(SelectedLookuptable.SortColumn))
                            {
                                // The table's SortColumn becomes an ascending sort on the view; an
                                // empty SortColumn leaves the view unsorted by this step.
                                GridView.SortDescriptions.Add(new System.ComponentModel.SortDescription(SelectedLookuptable.SortColumn, System.ComponentModel.ListSortDirection.Ascending));
                            }
                            if (SelectedLookuptable.SortComparers != null)
                            {
                                // Custom comparers from the table are added to the view so columns
                                // with their own ordering sort through them.
                                SelectedLookuptable.SortComparers.ForEach(x => GridView.SortComparers.Add(x));
                            }
                        }
                        // Subscribed on each new GridView, so DisplayedRowsCount follows records
                        // being added, removed or filtered out.
                        GridView.CollectionChanged += (oo, ee) =>
                        {
                            SetDisplayedRowsCount();
                        };
                        // Sets the count once right away, because no collection change has
                        // happened yet for the new view.
                        SetDisplayedRowsCount();
                    }
                }
            };
            // The count properties exist so their setters can raise CanExportSelected and
            // CanDeleteItem along with the count.
            SelectedLookuptables.CollectionChanged += (o, e) =>
            {
                SelectedLookuptablesCount = SelectedLookuptables.Count;
            };
            SelectedItems.CollectionChanged += (o, e) =>
            {
                SelectedItemsCount = SelectedItems.Count;
            };
        }

        #region Properties

        /// <summary>
        /// Raised to true only after a save that reported at least one written entry; no code here
        /// sets it back to false.
        /// </summary>
        public bool ChangesMade
        {
            get => _changesMade;
            private set
            {
                if (_changesMade == value)
                    return;
                _changesMade = value;
                OnPropertyChanged(nameof(ChangesMade));
            }
        }
        /// <summary>
        /// Replaced as a whole by each load rather than updated in place.
        /// </summary>
        public SortedObservableCollection<ILookuptable> Lookuptables
        {
            get => _lookuptables;
            set
            {
                if (Equals(Lookuptables, value))
                    return;
                _lookuptables = value;
                OnPropertyChanged(nameof(Lookuptables));
            }
        }
        public ILookuptable SelectedLookuptable
        {
            get => _selectedLookuptable;
            set
            {
                if (Equals(_selectedLookuptable, value))
                    return;
                _selectedLookuptable = value;
                OnPropertyChanged(nameof(SelectedLookuptable));
            }
        }
        public ObservableCollection<ILookuptable> SelectedLookuptables { get; }

        /// <summary>
        /// Natural sort in the current culture, so a title such as "Class 2" sorts before "Class
        /// 10" instead of after it.
        /// </summary>
        private static readonly IComparer<string> _comparer =
            StringComparer.CurrentCulture.WithNaturalSort();
        private bool _changesMade;
        private SortedObservableCollection<ILookuptable> _lookuptables;
        private ILookuptable _selectedLookuptable;
        private int _selectedLookuptablesCount;
        private ICollectionViewAdv _gridView;
        private IList _gridData;
        private ObservableCollection<GridColumn> _gridColumns;
        private ObservableCollection<object> _selectedItems;
        private int _selectedItemsCount;
        private int _displayedRowsCount;
        private bool _isSaving;

        /// <summary>
        /// Also notifies CanExportSelected, since that property is computed from this count and has
        /// no setter of its own.
        /// </summary>
        public int SelectedLookuptablesCount
        {
            get => _selectedLookuptablesCount;
            private set
            {
                if (_selectedLookuptablesCount == value)
                    return;
                _selectedLookuptablesCount = value;
                OnPropertyChanged(nameof(CanExportSelected));
                OnPropertyChanged(nameof(SelectedLookuptablesCount));
            }
        }

        /// <summary>
        /// Assigned by the view; setting it triggers the sort and row-count setup in the
        /// constructor's handler.
        /// </summary>
        public ICollectionViewAdv GridView
        {
            get => _gridView;
            set
            {
                if (Equals(_gridView, value))
                    return;
                _gridView = value;
                OnPropertyChanged(nameof(GridView));
            }
        }

        public IList GridData
        {
            get => _gridData;
            set
            {
                if (Equals(_gridData, value))
                    return;
                _gridData = value;
                OnPropertyChanged(nameof(GridData));
            }
        }

        public ObservableCollection<GridColumn> GridColumns
        {
            get => _gridColumns;
            set
            {
                if (Equals(GridColumns, value))
                    return;
                _gridColumns = value;
                OnPropertyChanged(nameof(GridColumns));
            }
        }

        public ObservableCollection<object> SelectedItems
        {
            get => _selectedItems;
            set
            {
                if (Equals(SelectedItems, value))
                    return;
                _selectedItems = value;
                OnPropertyChanged(nameof(SelectedItems));
            }
        }

        /// <summary>
        /// Also notifies CanDeleteItem, which is computed from this count.
        /// </summary>
        public int SelectedItemsCount
        {
            get => _selectedItemsCount;
            set
            {
                if (_selectedItemsCount == value)
                    return;
                _selectedItemsCount = value;
                OnPropertyChanged(nameof(CanDeleteItem));
                OnPropertyChanged(nameof(SelectedItemsCount));
            }
        }

        /// <summary>
        /// Shows how many records the grid view currently holds after filtering; kept up to date by
        /// SetDisplayedRowsCount.
        /// </summary>
        public int DisplayedRowsCount
        {
            get => _displayedRowsCount;
            private set
            {
                if (_displayedRowsCount == value)
                    return;
                _displayedRowsCount = value;
                OnPropertyChanged(nameof(DisplayedRowsCount));
            }
        }

        public bool IsSaving
        {
            get => _isSaving;
            private set
            {
                if (_isSaving == value)
                    return;
                _isSaving = value;
                OnPropertyChanged(nameof(IsSaving));
            }
        }

        #endregion Properties

        #region Commands

        #region ImportLookuptable

        /// <summary>
        /// Flow: file dialog, progress dialog, reading and importing on a worker thread, saving,
        /// closing the progress dialog, reloading all tables, then a success message. If the file
        /// dialog is cancelled, only IsSaving is toggled. Being async void, all failures must be
        /// caught here, where they are logged and shown.
        /// </summary>
        public async void Import()
        {
            try
            {
                IsSaving = true;
                // The filter string has the form "label|*.xml", so only XML files are offered.
                var dialog = new OpenFileDialog { Filter = LocalizationHelper.GetLocalized("XmlFile", true) + "|*.xml" };

                if (dialog.ShowDialog() == true)
                {
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ImportingData", true));
                    try
                    {
                    // File reading, deserialization and saving run off the UI thread so the
                    // progress dialog stays responsive.
                    await Task.Run(async () =>
                    {
                        string data = null;
                        using (var sr = new StreamReader(dialog.FileName))
                        {
                            data = sr.ReadToEnd();
                        }

                        // An empty file skips the import and save, but the reload and success
                        // message below still run.
                        if (!string.IsNullOrEmpty(data))
                        {
                            ImportLookuptables(data, Lookuptables, Repository);
                            if (await Repository.SaveAsync() > 0)
                                ChangesMade = true;
                        }
                    });
                    }
                    finally
                    {
                        // Closed in finally so a failed import does not leave the progress dialog
                        // open when the outer catch shows the error.
                        pd.CloseDialog(null);
                    }
                    // Reloading rebuilds the tables from the database so the grid shows the
                    // imported rows.
                    await LoadLookuptables();
                    await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.ImportSuccessfull", true));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsSaving = false;
            }
        }

        #endregion ImportLookuptable

        #region ImportDefaultLookuptable

        /// <summary>
        /// Same flow as Import, but the data comes from GetLookuptablesData in Default mode, which
        /// downloads it; a download failure arrives as an ISiManException with a localized message
        /// that the catch shows.
        /// </summary>
        public async void ImportDefault()
        {
            try
            {
                IsSaving = true;

                var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ImportingData", true));
                await Task.Run(async () =>
                {
                    var data = GetLookuptablesData(DefaultDataFetchMode.Default, null);

                    if (!string.IsNullOrEmpty(data))
                    {
                        ImportLookuptables(data, Lookuptables, Repository);
                        if (await Repository.SaveAsync() > 0)
                            ChangesMade = true;
                    }
                });
                pd.CloseDialog(null);
                await LoadLookuptables();
                await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.ImportSuccessfull", true));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsSaving = false;
            }
        }
        #endregion ImportDefaultLookuptable

        #region ExportLookuptables

        public async void ExportAll()
        {
            await DoExport(false);
        }

        /// <summary>
        /// The check repeats CanExportSelected so the command does nothing when no table is
        /// selected.
        /// </summary>
        public async void ExportSelected()
        {
            if (CanExportSelected)
                await DoExport(true);
        }

        public bool CanExportSelected => SelectedLookuptablesCount > 0;

        #endregion ExportLookuptables

        #region DeleteLookuptableItem

        /// <summary>
        /// Asks for confirmation, then deletes each selected row with its own save. If one save
        /// fails, its model object is attached back, an error naming that row is shown and the loop
        /// stops; rows deleted before it stay deleted.
        /// </summary>
        public async void DeleteItem()
        {

            try
            {
                IsSaving = true;
                if (CanDeleteItem)
                {
                    string question;
                    // One row names the item by its display text; for, say, 3 rows the message is
                    // built from the count "3" instead.
                    if (SelectedItemsCount == 1)
                    {
                        question = LocalizationHelper.GetLocalized(
                            "LookuptableItem", (SelectedItems.First() as IComboboxItem)?.DisplayText);
                    }
                    else
                    {
                        question = LocalizationHelper.GetLocalized("LookuptableItemPlusCount", SelectedItemsCount.ToString());
                    }
                    var r = await ShowDeleteDialog(question);
                    if (r.Type == DialogResultType.Yes)
                    {
                        var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing", true));
                        /* work on copy of collection to avoid exceptions while deleting items */
                        foreach (var selectedItem in SelectedItems.ToList().Cast<BaseModelDto>())
                        {
                            try
                            {
                                await Task.Run(async () =>
                                {
                                    // A separate HardDelete and save per row means a failure stops
                                    // at the row that caused it rather than rolling back the whole
                                    // selection.
                                    Repository.HardDelete(selectedItem.GetModelObject());
                                    if (await Repository.SaveAsync() > 0)
                                        ChangesMade = true;
                                });
                            }
                            catch (Exception)
                            {
                                /* error while saving, undo the delete */
                                pd.CloseDialog(null);
                                // The failed row's model object is given back to the repository,
                                // so the repository keeps tracking the row that stays in the grid.
                                Repository.Attach(selectedItem.GetModelObject());
                                await ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.CouldNotDeleteLookuptableItem", (selectedItem as IComboboxItem)?.DisplayText));
                                // Returning here skips the later CloseDialog call, since the
                                // progress dialog was already closed above; the finally still
                                // clears IsSaving.
                                return;
                            }
                            // The row leaves the grid's data only after its delete was saved, on
                            // the UI thread, keeping the grid in step with the database.
                            SelectedLookuptable.Data.Remove(selectedItem);
                        }
                        pd.CloseDialog(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsSaving = false;
            }
        }

        public bool CanDeleteItem => SelectedItemsCount > 0;

        #endregion DeleteLookuptableItem

        #region EditLookuptableItem

        /// <summary>
        /// The add-new row and the filter row hold no stored record, so they are skipped; other
        /// rows are converted from grid row index to record index before the record is looked up in
        /// GridView and saved.
        /// </summary>
        public async void CurrentCellEndEdit(CurrentCellEndEditEventArgs e)
        {
            if (GridView != null)
            {
                if (e.OriginalSender is SfDataGrid grid)
                {

                    if (!grid.IsAddNewIndex(e.RowColumnIndex.RowIndex))
                    {
                        if (!grid.IsFilterRowIndex(e.RowColumnIndex.RowIndex))
                        {
                            if (GridView.GetRecordAt(grid.ResolveToRecordIndex(e.RowColumnIndex.RowIndex))?.Data is BaseModelDto dto)
                            {
                                await SaveChanges(dto);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check box columns are saved on each value change here, while other columns are saved
        /// through CurrentCellEndEdit.
        /// </summary>
        public async void CurrentCellValueChanged(CurrentCellValueChangedEventArgs e)
        {
            if (e.Column is GridCheckBoxColumn)
            {
                if (e.Record is BaseModelDto dto)
                    await SaveChanges(dto);
            }
        }

        /// <summary>
        /// Supplies a new item from the selected table, so the add-new row edits an object of that
        /// table's type.
        /// </summary>
        public void AddNewRowInitiating(AddNewRowInitiatingEventArgs e)
        {
            if (SelectedLookuptable != null)
            {
                if (e.OriginalSender is SfDataGrid grid)
                {
                    e.NewObject = SelectedLookuptable.GetNew();
                }
            }
        }

        /// <summary>
        /// Runs synchronously up to its first await, so e.IsValid is set before the grid continues.
        /// Only new rows, which have no model object yet, are inserted here; existing rows are
        /// saved by the cell edit handlers.
        /// </summary>
        public async void RowValidating(RowValidatingEventArgs e)
        {
            try
            {
                if (e.RowData is BaseModelDto dto)
                {
                    IsSaving = true;
                    // For a technology with ShortDescription "ABC" and an empty LongDescription,
                    // the long description becomes "ABC" before validation.
                    if (dto is TechnologyDto td && !string.IsNullOrEmpty(td.ShortDescription) && string.IsNullOrEmpty(td.LongDescription))
                    {
                        td.LongDescription = td.ShortDescription;
                    }
                    dto.Validate();
                    e.IsValid = dto.IsValid;

                    /* if validation was successful, create new lookuptable and save to db */
                    if (dto.IsValid && dto.GetModelObject() == null)
                    {
                        await Task.Run(async () =>
                        {
                            if (dto.CreateModelObject() is LookuptableBase lookuptable)
                            {
                                // Links the new row to the project this window was opened for
                                // before it is inserted.
                                lookuptable.ProjectGuid = _project.Guid;
                                Repository.Insert(lookuptable);
                                if (await Repository.SaveAsync() > 0)
                                {
                                    ChangesMade = true;
                                }
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsSaving = false;
            }
        }

        #endregion EditLookuptableItem

        #region LoadLookuptables

        /// <summary>
        /// Entry point that starts the first load; Lookuptables, SelectedLookuptable and the grid
        /// stay empty until it completes.
        /// </summary>
        public async void Init()
        {
            await LoadLookuptables();
        }

        /// <summary>
        /// Resets the repository, fetches the project again, rebuilds Lookuptables sorted by title
        /// and restores the selection. Errors are logged and shown, and Loading is cleared in every
        /// case.
        /// </summary>
        private async Task LoadLookuptables()
        {
            try
            {
                Loading = true;
                ResetRepository();

                /* refresh current selection after reload */
                string selectedId = SelectedLookuptable?.Id;

                await Task.Run(async () =>
                {
                    _project = ProjectDto.Create(await Repository.GetAsync<Data.Models.Project>(_project.Guid));
                    Repository.Context.ProxyCreationEnabled = false;

                    // Tables are ordered by Title using the natural-sort comparer.
                    Lookuptables = new SortedObservableCollection<ILookuptable>(_project.GetAllLookuptables(), Comparer<ILookuptable>.Create((x, y) => _comparer.Compare(x.Title, y.Title)));
                });

                if (!string.IsNullOrEmpty(selectedId))
                {
                    // If the previously selected table is gone, FirstOrDefault yields null and the
                    // handler clears the grid.
                    SelectedLookuptable = Lookuptables.FirstOrDefault(x => x.Id == selectedId);
                }
                else
                {
                    // Without a previous selection the first table by title is chosen, or null
                    // when the project has none.
                    SelectedLookuptable = Lookuptables.FirstOrDefault();
                }

                Loading = false;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
            finally
            {
                Loading = false;
            }

        }
        #endregion LoadLookuptables

        #endregion Commands

        #region Methods

        /// <summary>
        /// Only existing, valid rows are saved: the DTO values are copied onto its model object and
        /// the repository is saved on a worker thread. On failure the error is shown and the DTO is
        /// refreshed through UpdateModel, so the grid stops showing a value that was not stored.
        /// </summary>
        private async Task SaveChanges(BaseModelDto dto)
        {
            try
            {
                if (dto.GetModelObject() != null && dto.IsValid)
                {
                    IsSaving = true;
                    await Task.Run(async () =>
                    {
                        dto.MapToModelObject();

                        if (await Repository.SaveAsync() > 0)
                        {
                            ChangesMade = true;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
                /* update database value */
                await dto.UpdateModel(Repository);
            }
            finally
            {
                IsSaving = false;
            }
        }

        /// <summary>
        /// Exports either the selected tables or all of them to a chosen XML file. An empty list
        /// returns before any dialog opens. Species and technology tables can be limited to
        /// favorites for the export only; their filters are cleared again in finally, so later
        /// views of those tables are not filtered.
        /// </summary>
        private async Task DoExport(bool selectedOnly)
        {
            try
            {
                var lookuptablesToExport = selectedOnly ? SelectedLookuptables.ToList() : Lookuptables.ToList();
                if (lookuptablesToExport.Count == 0)
                    return;
                var dialog = new SaveFileDialog { Filter = LocalizationHelper.GetLocalized("XmlFile", true) + "|*.xml", FileName = "Lookuptables.xml" };

                if (dialog.ShowDialog() == true)
                {
                    // Picks the tables whose Id equals the PlantSpecies or Technology type name,
                    // the only ones that offer the favorites-only export.
                    var ltSpeciesTechnology = lookuptablesToExport.Where(x => x.Id == nameof(PlantSpecies) || x.Id == nameof(Technology)).ToList();
                    var favoriteOnly = false;
                    if (ltSpeciesTechnology.Count > 0)
                    {
                        if ((await ShowConfirmDialog(
                            LocalizationHelper.GetLocalized("Messages.Question", true),
                            LocalizationHelper.GetLocalized("Messages.ExportOnlyFavorite", true))).Type == DialogResultType.Yes)
                        {
                            favoriteOnly = true;

                            foreach (var sp in ltSpeciesTechnology)
                            {
                                if (sp is Lookuptable<PlantSpeciesDto> speciesLt)
                                {
                                    // The filter is set on the table object itself, so it affects
                                    // everything that reads the table until it is reset below.
                                    speciesLt.ModelsFilter = (ps) => ps.IsFavorite;
                                }
                                else if (sp is Lookuptable<TechnologyDto> techLt)
                                {
                                    techLt.ModelsFilter = (t) => t.IsFavorite;
                                }
                            }
                        }
                    }

                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ExportingData", true));

                    try
                    {
                    // StreamWriter with a path overwrites an existing file, which matches the save
                    // dialog's choice.
                    await Task.Run(() =>
                    {
                        using (var writer = new StreamWriter(dialog.FileName))
                        {
                            var c = new ConfigurationContainer(CustomSerializationExtensions.Default.ToArray());
                            // The project link, keys, timestamps and record-state members of every
                            // table are left out, so the file holds only table content and can be
                            // imported into another project.
                            c.EnableAllConstructors().EnableReferences()
                                .Type<LookuptableBase>()
                                .Member(x => x.Project).Ignore()
                                .Member(x => x.ProjectGuid).Ignore()
                                .Member(x => x.Guid).Ignore()
                                .Member(x => x.LastChange).Ignore()
                                .Member(x => x.RecordState).Ignore()
                                .Member(x => x.ToDelete).Ignore();
                            writer.Write(lookuptablesToExport.ExtendedXMLSerialize(c, nameof(DoExport)));
                        }
                    });
                    }
                    finally
                    {
                        pd.CloseDialog(null);
                        if (favoriteOnly)
                        {
                            foreach (var sp in ltSpeciesTechnology)
                            {
                                if (sp is Lookuptable<PlantSpeciesDto> speciesLt)
                                {
                                    speciesLt.ModelsFilter = null;
                                }
                                else if (sp is Lookuptable<TechnologyDto> techLt)
                                {
                                    techLt.ModelsFilter = null;
                                }
                            }
                        }
                    }
                    await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Uses the view's Records count, which reflects filtering; with no view or no records the
        /// count is 0.
        /// </summary>
        private void SetDisplayedRowsCount()
        {
            if (GridView != null)
            {
                if (GridView.Records != null)
                {
                    DisplayedRowsCount = GridView.Records.Count;
                    return;
                }
            }
            DisplayedRowsCount = 0;
        }

        /// <summary>
        /// Static so it can be used without this window. Each table in the XML is matched by Id
        /// against currentLookuptables and imports its data into the match; Ids in skip and tables
        /// with no match are ignored. Example: a file with A, B and C, skip containing B and
        /// current tables A and B imports only into A.
        /// </summary>
        public static void ImportLookuptables(string data, IList<ILookuptable> currentLookuptables, IRepository repo, IList<string> skip = null)
        {
            // Reading needs no ignored members, since the export left those members out of the
            // file.
            var c = new ConfigurationContainer().EnableAllConstructors().EnableReferences();
            foreach (var sourceLookuptable in data.ExtendedXMLDeserialize<List<ILookuptable>>(c, nameof(ImportLookuptables)))
            {
                if (skip != null && skip.Contains(sourceLookuptable.Id))
                    continue;
                /* Do not only use lookuptables loaded in app, because this might be data coming from newer app version */
                var targetLookuptable = currentLookuptables.FirstOrDefault(x => x.Id == sourceLookuptable.Id);
                if (targetLookuptable != null)
                    targetLookuptable.ImportData(sourceLookuptable, repo);
            }
        }

        /// <summary>
        /// Default mode downloads a file chosen by the lowercased culture name, so a culture
        /// "de-CH" requests the "de-ch" file. Custom mode reads the given file. Any other mode
        /// returns null, which the callers treat as no data.
        /// </summary>
        public static string GetLookuptablesData(DefaultDataFetchMode mode, string customPath)
        {
            string data = null;
            if (mode == DefaultDataFetchMode.Default)
            {
                var webPath = $"https://www.lookuptables-host.example/iSi5/lookuptables/" +
                    $"lookuptables_{Program.Settings.CultureName.ToLower()}.xml";

                try
                {
                    data = Io.DownloadString(webPath);
                }
                catch (Exception ex)
                {
                    // Replaces the download error with a localized message and keeps the original
                    // exception as the inner exception.
                    throw new ISiManException(LocalizationHelper.GetLocalized("Messages.DefaultLookuptableDownloadError", true), ex);
                }
            }
            else if (mode == DefaultDataFetchMode.Custom)
            {
                if (!string.IsNullOrEmpty(customPath) && File.Exists(customPath))
                {
                    using (StreamReader file = new StreamReader(customPath))
                    {
                        data = file.ReadToEnd();
                        // The path is remembered in the settings only after the file was read to
                        // the end.
                        Program.Settings.LastCustomLookuptablePath = customPath;
                    }
                }
                else
                {
                    // A missing path and a path to a file that does not exist both end here with
                    // the same localized message.
                    throw new ISiManException(LocalizationHelper.GetLocalized("Messages.LookuptableFileNotFound", customPath));
                }
            }
            return data;
        }

        #endregion Methods

        #region Disposable

        /// <summary>
        /// After base disposal, the item grid of the owning LookuptableManagerView is disposed too,
        /// when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (_window is LookuptableManagerView window)
                    window.ItemsGrid.Dispose();
            }
        }

        #endregion Disposable
    }
}
