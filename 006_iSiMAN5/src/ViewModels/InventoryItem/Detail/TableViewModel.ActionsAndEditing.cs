/*
 * Backs the table view of inventory items: toolbar actions on the selected grid rows, saved column
 * presets and in-grid editing with background saves. Each action checks its Can guard, collects
 * the Guids of the selected InventoryItemTableDto rows and passes them to ProjectDetail or the
 * levels control. When that call reports a change, the action reloads the rows through
 * LoadInventoryItems. Errors are logged and shown in an error dialog. The grid handlers use
 * CanEditCell to decide per cell whether editing is allowed, and they save committed values
 * through SaveCellData. The view arrives through IViewAware, and _view stays null until then, so
 * actions that need the view do nothing before it is attached.
 */
using Caliburn.Micro;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Map.Gps;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.WorkOrders;
using iSiMAN5.ViewModels.Project;
using iSiMAN5.ViewModels.Project.Detail;
using iSiMAN5.Views.InventoryItem.Detail;
using Mapsui.Geometries;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid;

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
    internal partial class TableViewModel : InventoryItemViewBase, IViewAware
    {
        #region Properties

        /// <summary>
        /// Raised from AttachView only when the attached view is a TableView, with the same view
        /// and context that were passed in.
        /// </summary>
        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        /// <summary>
        /// True only when exactly one level is displayed and every selected row carries the Guid of
        /// the first one. It uses the same test as CanPlusMinus.
        /// </summary>
        public bool CanMinus
        {
            get
            {
                // For example, two selected rows of one item pass, two rows of different items
                // fail, and any selection fails while two levels are shown.
                if (LevelsToDisplay.Count == 1 && SelectedInventoryItemsCount > 0)
                {
                    // First() relies on the count check above for a non-empty selection.
                    Guid firstGuid = SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).Guid).First();
                    return SelectedInventoryItems.All(x => ((InventoryItemTableDto)x).Guid == firstGuid);
                }
                else
                {
                    return false;
                }
            }
        }
        
        /// <summary>
        /// Caliburn.Micro binds CanPlusMinus as the guard of this action, and the guard is checked
        /// again here because the method can also be called directly. The order change uses the
        /// level and the Number of the first selected row.
        /// </summary>
        public async void PlusMinus()
        {
            if (CanPlusMinus)
            {
                // A row without a Number is ignored silently, with no dialog.
                if (FirstSelectedInventoryItem.Number.HasValue)
                {
                    try
                    {
                        // ProjectDetail returns true only when something changed, and only then
                        // are the rows reloaded.
                        if (await ProjectDetail.PlusMinus(FirstSelectedInventoryItem.LevelGuid, FirstSelectedInventoryItem.Number.Value))
                        {
                            await LoadInventoryItems();
                        }
                    }
                    catch (ISiManException ex)
                    {
                        // Application exceptions carry a message meant for the user, so they are
                        // shown without logging. This catch must stay before the general one.
                        await ShowErrorDialog(ex.Message);
                    }
                    catch (Exception ex)
                    {
                        // Any other exception is logged before its message is shown.
                        Log.Error(ex);
                        await ShowErrorDialog(ex.Message);
                    }
                }
            }
        }

        public bool CanPlusMinus
        {
            get
            {
                if (LevelsToDisplay.Count == 1 && SelectedInventoryItemsCount > 0)
                {
                    Guid firstGuid = SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).Guid).First();
                    return SelectedInventoryItems.All(x => ((InventoryItemTableDto)x).Guid == firstGuid);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Resets the order of the single displayed level. LevelsToDisplay.First() relies on
        /// CanResetOrder, which requires exactly one level.
        /// </summary>
        public async void ResetOrder()
        {
            if (CanResetOrder)
            {
                try
                {
                    if (await ProjectDetail.ResetOrder(LevelsToDisplay.First().Guid))
                    {
                        await LoadInventoryItems();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanResetOrder
        {
            get
            {
                return LevelsToDisplay.Count == 1;
            }
        }

        /// <summary>
        /// Sends each selected item once to the inspection date dialog in ProjectDetail.
        /// </summary>
        public async void InspectionDate()
        {
            if (CanInspectionDate)
            {
                try
                {
                    // Distinct merges rows that share a Guid, so for example rows A, A, B become
                    // [A, B].
                    List<Guid> inventoryItemGuids = SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).Guid).Distinct().ToList();
                    if (await ProjectDetail.InspectionDate(inventoryItemGuids))
                    {
                        await LoadInventoryItems();
                    }
                    // With the LevelsInspection setting on, the levels control is refreshed even
                    // when the dialog reported no change.
                    if (App.Program.Settings.LevelsInspection)
                    {
                        await Parent.Parent.LevelsControl.Refresh();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        /// <summary>
        /// Disabled while ProjectDetail sets inspection dates automatically.
        /// </summary>
        public bool CanInspectionDate
        {
            get
            {
                return SelectedInventoryItemsCount > 0 && !ProjectDetail.AutoInspectionDate;
            }
        }

        /// <summary>
        /// Same flow as InspectionDate for the inspection cycle, but the levels control is not
        /// refreshed.
        /// </summary>
        public async void InspectionCycle()
        {
            if (CanInspectionCycle)
            {
                try
                {
                    List<Guid> inventoryItemGuids = SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).Guid).Distinct().ToList();
                    if (await ProjectDetail.InspectionCycle(inventoryItemGuids))
                    {
                        await LoadInventoryItems();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanInspectionCycle
        {
            get
            {
                return SelectedInventoryItemsCount > 0;
            }
        }

        /// <summary>
        /// Diameter correction for the selected items. The rows are reloaded only when
        /// ProjectDetail reports a change.
        /// </summary>
        public async void DiameterCorrect()
        {
            if (CanDiameterCorrect)
            {
                try
                {
                    // No Distinct here, so the list has one entry per selected row, and rows
                    // sharing an item repeat its Guid.
                    List<Guid> inventoryItemGuids = SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).Guid).ToList();
                    if (await ProjectDetail.DiameterCorrect(inventoryItemGuids))
                    {
                        await LoadInventoryItems();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanDiameterCorrect
        {
            get
            {
                return SelectedInventoryItemsCount > 0;
            }
        }

        /// <summary>
        /// Opens planned works for the distinct selected items and reloads the rows when
        /// ProjectDetail reports a change.
        /// </summary>
        public async void TreeWork()
        {
            if (CanTreeWork)
            {
                try
                {
                    List<Guid> inventoryItemGuids = SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).Guid).Distinct().ToList();
                    if (await ProjectDetail.TreeWork(inventoryItemGuids))
                    {
                        await LoadInventoryItems();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanTreeWork
        {
            get
            {
                return SelectedInventoryItemsCount > 0;
            }
        }

        /// <summary>
        /// Shows the history of the first selected row's item and passes its Number as text for
        /// display. CanHistory ensures all selected rows belong to that item.
        /// </summary>
        public async void History()
        {
            if (CanHistory)
            {
                try
                {
                    await ProjectDetail.History(FirstSelectedInventoryItem.Guid, FirstSelectedInventoryItem.Number.ToString());
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        /// <summary>
        /// True only when at least one row is selected and all selected rows share one Guid. This
        /// means several rows of one item are allowed, but two items are not.
        /// </summary>
        public bool CanHistory
        {
            get
            {
                if (SelectedInventoryItemsCount > 0)
                {
                    Guid firstGuid = SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).Guid).First();
                    return SelectedInventoryItems.All(x => ((InventoryItemTableDto)x).Guid == firstGuid);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Has no guard, so the filter dialog can always be opened.
        /// </summary>
        public async void Filter()
        {
            try
            {
                await ProjectDetail.Filter();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Reloads the rows, then refreshes the detached map data. Because this is async void,
        /// callers such as Gps and AddToWorkOrder cannot await it, and their code continues once
        /// the load first yields.
        /// </summary>
        public async void RefreshData()
        {
            await LoadInventoryItems();
            Parent.RefreshDetachedMapData();
        }

        /// <summary>
        /// Clears the saved column layout before InitColumnsSetup runs, then reloads the rows into
        /// the rebuilt columns.
        /// </summary>
        public async void RestoreDefault()
        {
            App.Program.Settings.TableViewColumnsSettings = null;
            InitColumnsSetup();
            await LoadInventoryItems();
        }

        /// <summary>
        /// Hands the distinct selected Guids to the levels control to move them. The null second
        /// argument is passed through unchanged.
        /// </summary>
        public async void Move()
        {
            if (CanMove)
            {
                try
                {
                    List<Guid> inventoryItemGuids = SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).Guid).Distinct().ToList();
                    await Parent.Parent.LevelsControl.MoveInventoryItems(inventoryItemGuids, null);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanMove
        {
            get
            {
                return SelectedInventoryItemsCount > 0;
            }
        }

        /// <summary>
        /// Writes the current GPS position into the single selected item. With GPS off, the call
        /// only switches GPS on and persists that setting, so the user must run it again once a fix
        /// exists. When GPS is on but has no location, or when the selection is not exactly one
        /// table row, nothing happens.
        /// </summary>
        public async void Gps()
        {
            try
            {
                if (SelectedInventoryItemsCount == 1)
                {
                    if (SelectedInventoryItems[0] is InventoryItemTableDto selectedItem)
                    {
                        if (GpsManager != null)
                        {
                            if (GpsManager.Status == GpsStatus.On && GpsManager.HasLocation)
                            {
                                // The repository lives until the save finishes, so the same
                                // instance that loads the item also saves the change made to it.
                                using (Data.Repositories.IRepository repo = GetRepository())
                                {
                                    Data.Models.InventoryItem inventoryItem = null;
                                    // The load runs on a worker thread to keep the UI responsive.
                                    await Task.Run(async () =>
                                    {
                                        inventoryItem = await repo.GetAsync<Data.Models.InventoryItem>(selectedItem.Guid);
                                    });
                                    if (inventoryItem == null)
                                    {
                                        // An item deleted since the grid was loaded ends here, and
                                        // its localized message reaches the outer catch.
                                        throw new ISiManException(LocalizationHelper.GetLocalized("Messages.InventoryItemNotFound", true));
                                    }
                                    else
                                    {
                                        InventoryItemDto idto = InventoryItemDto.Create(inventoryItem, Project, false);
                                        // An item that already has a location needs user
                                        // confirmation. Any answer other than Yes leaves the item
                                        // unchanged.
                                        if (idto.HasLocation)
                                        {
                                            DialogResult dialogResult = await ShowConfirmDialog(LocalizationHelper.GetLocalized("Messages.Question", true), LocalizationHelper.GetLocalized("Messages.OverwriteLocation", true));
                                            if (dialogResult.Type != DialogResultType.Yes)
                                            {
                                                return;
                                            }
                                        }
                                        // The progress dialog is closed in the finally block
                                        // below, so it also closes when the save throws.
                                        ProgressDialogController pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.SavingData", true));
                                        try
                                        {
                                            await Task.Run(async () =>
                                            {
                                                // The coordinates are read on the worker thread at
                                                // save time. HasLocation was checked before the
                                                // confirmation dialog.
                                                double lon = GpsManager.Longitude.Value;
                                                double lat = GpsManager.Latitude.Value;
                                                // A single plant gets the point directly as decimal
                                                // longitude and latitude.
                                                if (inventoryItem is Data.Models.Interfaces.IInventoryItemSingle iis)
                                                {
                                                    iis.GpsLongitude = (decimal)lon;
                                                    iis.GpsLatitude = (decimal)lat;
                                                }
                                                else if (inventoryItem is Data.Models.Interfaces.IInventoryItemGroup iig)
                                                {
                                                    // A group gets a square of size 5.0 built around the
                                                    // point in EPSG 4326 (WGS 84 longitude and
                                                    // latitude). It is stored as hex-encoded WKB.
                                                    Polygon polygon = App.Extensions.MapsuiExtensions.CreateSquare(new Mapsui.Geometries.Point(lon, lat), 5.0, 4326);
                                                    iig.GroupGeometry = polygon.AsBinary().ToHexString();
                                                }
                                                // The list control is updated with the new location
                                                // before SaveAsync writes it.
                                                Parent.Parent.InventoryItemListControl.UpdateLocationData(inventoryItem);
                                                await repo.SaveAsync();
                                            });
                                            // Runs only after the save completed, so the reloaded
                                            // rows show the new location.
                                            RefreshData();
                                        }
                                        finally
                                        {
                                            pd.CloseDialog();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Only the Off status switches GPS on. Other statuses, or On
                                // without a location, do nothing.
                                if (GpsManager.Status == GpsStatus.Off)
                                {
                                    GpsManager.IsEnabled = true;
                                    App.Program.Settings.MapGpsEnabled = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Lets the user pick a work order and adds the works of the selected rows to it. The
        /// chooser view model is disposed when the using block ends.
        /// </summary>
        public async void AddToWorkOrder()
        {
            if (CanAddToWorkOrder)
            {
                try
                {
                    using (WorkOrderChooserViewModel vm = new WorkOrderChooserViewModel(Database, ProjectDetail.Project))
                    {
                        DialogResult dialogResult = await ShowDialog(vm);
                        if (dialogResult.Type == DialogResultType.Ok)
                        {
                            ProgressDialogController pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing", true));
                            // Rows without a Work are skipped. For example, three selected rows
                            // where one has no work yield two work Guids.
                            List<Guid> workGuids = SelectedInventoryItems.Select(x => (InventoryItemTableDto)x).Where(x => x.Work != null).Select(x => x.Work.Guid).ToList();
                            // AddWork returns how many works were actually added.
                            int count = await vm.SelectedWorkOrder.AddWork(workGuids, Database);
                            pd.CloseDialog();
                            // A reload is needed only when something was added and the work order
                            // filter is active, because only then can the filtered set of rows
                            // change.
                            if (count > 0)
                            {
                                if (ProjectDetail.FilterSetup.IsWorkOrderFilterSet)
                                {
                                    RefreshData();
                                }
                            }
                            // The count is always reported, including zero.
                            await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.AddToWorkOrderSuccessfull", new string[] { count.ToString(), vm.SelectedWorkOrder?.Number }));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        /// <summary>
        /// Allowed only in the Single display type and when at least one selected row has a work.
        /// </summary>
        public bool CanAddToWorkOrder
        {
            get
            {
                if (DisplayType == DisplayTypes.Single && SelectedInventoryItemsCount > 0)
                {
                    return SelectedInventoryItems.Any(x => ((InventoryItemTableDto)x).Work != null);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Selects every grid row before switching to the map view. Without an attached view,
        /// nothing happens.
        /// </summary>
        public async void ShowMap()
        {
            if (_view != null)
            {
                _view.InventoryItemGrid.SelectAll(true);
                await Parent.ShowView(InventoryItemViewType.Map);
            }
        }

        /// <summary>
        /// Clears the column filters of the grid. Without a view this does nothing.
        /// </summary>
        public async void RemoveTableFilters()
        {
            try
            {
                if (_view != null)
                {
                    _view.InventoryItemGrid.ClearFilters();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// IViewAware entry point for Caliburn.Micro. Any view that is not a TableView sets _view
        /// to null and raises no event.
        /// </summary>
        public void AttachView(object view, object context = null)
        {
            _view = view as TableView;
            if (_view != null)
            {
                ViewAttached?.Invoke(this, new ViewAttachedEventArgs { Context = context, View = view });
            }
        }

        /// <summary>
        /// Returns the attached view whatever the context is, or null before a TableView is
        /// attached.
        /// </summary>
        public object GetView(object context = null)
        {
            return _view;
        }

        /// <summary>
        /// Backed by _presetName. An ordinal-equal value raises no notifications. A change also notifies
        /// CanSavePreset, so the save button follows the text.
        /// </summary>
        public string PresetName
        {
            get
            {
                return _presetName;
            }
            set
            {
                if (string.Equals(_presetName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _presetName = value;
                OnPropertyChanged("CanSavePreset");
                OnPropertyChanged("PresetName");
            }
        }

        /// <summary>
        /// Backed by _newPresetName, and notifies only when the value changes by ordinal comparison.
        /// </summary>
        public string NewPresetName
        {
            get
            {
                return _newPresetName;
            }
            set
            {
                if (string.Equals(_newPresetName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _newPresetName = value;
                OnPropertyChanged("NewPresetName");
            }
        }

        /// <summary>
        /// Backed by _presets. Assigning an equal collection raises no change notification.
        /// </summary>
        public SortedObservableCollection<ViewPreset> Presets
        {
            get
            {
                return _presets;
            }
            set
            {
                if (object.Equals(Presets, value))
                {
                    return;
                }
                _presets = value;
                OnPropertyChanged("Presets");
            }
        }

        /// <summary>
        /// Backed by _selectedPreset. A change also notifies CanLoadPreset and CanDeletePreset, because both
        /// guards depend on this value.
        /// </summary>
        public ViewPreset SelectedPreset
        {
            get
            {
                return _selectedPreset;
            }
            set
            {
                if (object.Equals(_selectedPreset, value))
                {
                    return;
                }
                _selectedPreset = value;
                OnPropertyChanged("CanLoadPreset");
                OnPropertyChanged("CanDeletePreset");
                OnPropertyChanged("SelectedPreset");
            }
        }

        /// <summary>
        /// Stores the current column layout under PresetName, persists the list through SavePresets
        /// and clears the name. Clearing the name disables CanSavePreset until new text is entered.
        /// </summary>
        public async void SavePreset()
        {
            if (CanSavePreset)
            {
                try
                {
                    ViewPreset vp = new ViewPreset
                    {
                        Name = PresetName,
                        Groups = GetColumnSettings(),
                    };
                    Presets.Add(vp);
                    SavePresets();
                    PresetName = null;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanSavePreset
        {
            get
            {
                return !string.IsNullOrEmpty(PresetName);
            }
        }

        /// <summary>
        /// Enter in the name box saves the preset. SavePreset checks its guard again, so an empty
        /// name is ignored.
        /// </summary>
        public void PresetNameEnterPressed()
        {
            SavePreset();
        }

        /// <summary>
        /// Applies the selected preset's column groups. The setup panel closes only after
        /// ReloadViewSetup succeeds and stays open on error.
        /// </summary>
        public async void LoadPreset()
        {
            if (CanLoadPreset)
            {
                try
                {
                    await ReloadViewSetup(SelectedPreset.Groups);
                    ViewSetupOpened = false;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanLoadPreset
        {
            get
            {
                return SelectedPreset != null;
            }
        }

        /// <summary>
        /// A double-click acts like the load button, including its guard.
        /// </summary>
        public void PresetItemDoubleClicked()
        {
            LoadPreset();
        }

        /// <summary>
        /// Asks for confirmation first. Only Yes removes the preset and persists the shortened
        /// list.
        /// </summary>
        public async void DeletePreset()
        {
            if (CanDeletePreset)
            {
                try
                {
                    DialogResult dialogResult = await ShowDeleteDialog(LocalizationHelper.GetLocalized("SelectedPreset", true));
                    if (dialogResult.Type == DialogResultType.Yes)
                    {
                        Presets.Remove(SelectedPreset);
                        SavePresets();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanDeletePreset
        {
            get
            {
                return SelectedPreset != null;
            }
        }

        /// <summary>
        /// Toggles the toolbar between Top and Bottom. Any value other than Top, such as Left,
        /// becomes Top.
        /// </summary>
        public void ToolbarDock()
        {
            if (App.Program.Settings.TableViewToolbarDock == System.Windows.Controls.Dock.Top)
            {
                App.Program.Settings.TableViewToolbarDock = System.Windows.Controls.Dock.Bottom;
            }
            else
            {
                App.Program.Settings.TableViewToolbarDock = System.Windows.Controls.Dock.Top;
            }
        }

        #endregion

        #region SfDataGrid

        /// <summary>
        /// In the filter row, only the TotalResultAlert column is blocked from editing. In data
        /// rows, an edit is cancelled unless CanEditCell allows it. If CanEditCell throws, the
        /// error is only logged and e.Cancel keeps its previous value.
        /// </summary>
        public void CurrentCellBeginEdit(CurrentCellBeginEditEventArgs e)
        {
            if (e.OriginalSender is SfDataGrid grid)
            {
                if (GridIndexResolver.IsFilterRowIndex(grid, e.RowColumnIndex.RowIndex))
                {
                    if (e.Column.MappingName == "TotalResultAlert")
                    {
                        e.Cancel = true;
                    }
                }
                else
                {
                    if (GetGridRecord(grid, e.RowColumnIndex) is InventoryItemTableDto dto)
                    {
                        try
                        {
                            e.Cancel = !CanEditCell(e.Column, dto);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check box columns are saved here as soon as their value changes, while other columns are
        /// saved in CurrentCellEndEdit. The save runs on a worker thread and is not awaited, so
        /// _saving is reset right after the save starts.
        /// </summary>
        public void CurrentCellValueChanged(CurrentCellValueChangedEventArgs e)
        {
            if (e.Column is GridCheckBoxColumn)
            {
                if (e.Record is InventoryItemTableDto inventoryItem)
                {
                    _saving = true;
                    if (CanEditCell(e.Column, inventoryItem))
                    {
                        TableColumn column = GetTableColumn(e.Column);
                        if (column != null)
                        {
                            Task.Run(async () =>
                            {
                                await SaveCellData(inventoryItem, new List<TableColumn> { column });
                            });
                        }
                    }
                    else
                    {
                        // For a row that may not be edited, the check box is set back to false.
                        inventoryItem.SetPropertyValue(e.Column.MappingName, false);
                    }
                    _saving = false;
                }
            }
        }

        /// <summary>
        /// Looks up the database column for the row's table. ValidateCell returns a success flag
        /// and a message, and a failed check marks the cell invalid with that message. Columns with
        /// no matching TableColumn always pass.
        /// </summary>
        public void CurrentCellValidating(CurrentCellValidatingEventArgs e)
        {
            if (e.RowData is ITableViewDto dto)
            {
                TableColumn column = GetTableColumn(e.Column, dto.DatabaseTable);
                if (column != null)
                {
                    var res = ValidateCell(column, e.RowData, e.NewValue);
                    if (!res.Item1)
                    {
                        e.IsValid = false;
                        e.ErrorMessage = res.Item2;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the edited cell of a data row on a worker thread. Edits in the filter row are
        /// never saved.
        /// </summary>
        public void CurrentCellEndEdit(CurrentCellEndEditEventArgs e)
        {
            if (e.OriginalSender is SfDataGrid grid)
            {
                if (!GridIndexResolver.IsFilterRowIndex(grid, e.RowColumnIndex.RowIndex))
                {
                    _saving = true;
                    object record = GetGridRecord(grid, e.RowColumnIndex);
                    // RowColumnIndex also counts layout columns such as the row header, so it is
                    // converted before it is used to index grid.Columns.
                    GridColumn column = grid.Columns[GridIndexResolver.ResolveToGridVisibleColumnIndex(grid, e.RowColumnIndex.ColumnIndex)];
                    if (record is ITableViewDto dto && column != null)
                    {
                        // The lookup uses the row's own DatabaseTable, so the same grid column can
                        // map to a different TableColumn on rows of a different type.
                        TableColumn dbColumn = GetTableColumn(column, dto.DatabaseTable);
                        if (dbColumn != null)
                        {
                            Task.Run(async () =>
                            {
                                await SaveCellData(dto, new List<TableColumn> { dbColumn });
                            });
                        }
                    }
                    _saving = false;
                }
            }
        }

        #endregion

        #region Columns

        /// <summary>
        /// Resets the table zoom to 100 percent.
        /// </summary>
        public void ScaleIconClicked()
        {
            App.Program.Settings.TableViewScaleFactor = 1;
        }

        /// <summary>
        /// Decides whether a cell may be edited. The column must allow editing, and then the rule
        /// depends on the table the column reads from. Unknown columns, null rows and any table not
        /// listed here give false.
        /// </summary>
        public bool CanEditCell(GridColumn gridColumn, InventoryItemTableDto inventoryItem)
        {
            TableColumn column = GetTableColumn(gridColumn);
            if (column != null && inventoryItem != null)
            {
                if (!column.AllowEditing)
                {
                    return false;
                }
                switch (column.DatabaseTable)
                {
                    case TableColumn.Tables.InventoryItem:
                        // Inventory item columns are editable only where the row's type has that
                        // property.
                        return inventoryItem.PropertyAvailable(column.DatabaseColumnName);
                    case TableColumn.Tables.Udf:
                        // UDF columns follow the project's flag for the row's type. For example, a
                        // Tree row in a UDF column with ForTree false is read-only. Any other type
                        // falls to the final false.
                        switch (inventoryItem.Type)
                        {
                            case Data.Models.InventoryItemTypes.Tree:
                                return column.ProjectUdfSettings.ForTree;
                            case Data.Models.InventoryItemTypes.TreeGroup:
                                return column.ProjectUdfSettings.ForTreeGroup;
                            case Data.Models.InventoryItemTypes.Shrub:
                                return column.ProjectUdfSettings.ForShrub;
                            case Data.Models.InventoryItemTypes.ShrubGroup:
                                return column.ProjectUdfSettings.ForShrubGroup;
                        }
                        break;
                    case TableColumn.Tables.TreeWork:
                        // Work, pathogen and group species columns need the matching sub-record on
                        // the row. Group species also requires a tree group or shrub group.
                        return inventoryItem.Work != null;
                    case TableColumn.Tables.Pathogen:
                        return inventoryItem.Pathogen != null;
                    case TableColumn.Tables.GroupPlantSpecies:
                        return (inventoryItem.Type == Data.Models.InventoryItemTypes.TreeGroup || inventoryItem.Type == Data.Models.InventoryItemTypes.ShrubGroup) && inventoryItem.GroupPlantSpecies != null;
                }
            }
            return false;
        }

        /// <summary>
        /// Stores the three detail grids first, because SetDetailGridColumns is called right after
        /// to set up their columns.
        /// </summary>
        public void SetGrids(Syncfusion.UI.Xaml.Grid.SfDataGrid workGrid, Syncfusion.UI.Xaml.Grid.SfDataGrid pathogenGrid, Syncfusion.UI.Xaml.Grid.SfDataGrid groupPlantSpeciesGrid)
        {
            WorkGrid = workGrid;
            PathogenGrid = pathogenGrid;
            GroupPlantSpeciesGrid = groupPlantSpeciesGrid;
            SetDetailGridColumns();
        }

        /// <summary>
        /// Moves to the next column whose name matches the search text and selects it in the setup
        /// list. After the last match, it wraps to the first. For example, with three matches and
        /// the third one last used, lastIndex is 3, and col stays the first match. A last column
        /// that is no longer in the list gives IndexOf −1 + 1 = 0, which is also the first match.
        /// </summary>
        public void ColumnSearchNext()
        {
            if (!string.IsNullOrEmpty(ColumnSearch))
            {
                if (SearchedColumns != null)
                {
                    if (SearchedColumns.Count > 0)
                    {
                        TableColumn col = SearchedColumns.First();
                        if (_lastSearchedColumn != null)
                        {
                            int lastIndex = SearchedColumns.ToList().IndexOf(_lastSearchedColumn) + 1;
                            if (lastIndex < SearchedColumns.Count)
                            {
                                col = SearchedColumns[lastIndex];
                            }
                        }
                        // Only list items that exist in the visual tree are found. When the column
                        // has none, nothing is selected and _lastSearchedColumn keeps its old
                        // value.
                        var item = _view.SetupItems.FindVisualChildren<ListBoxItem>().FirstOrDefault(x => x.DataContext == col);
                        if (item != null)
                        {
                            ListBox parent = item.FindParent<ListBox>();
                            if (parent != null)
                            {
                                // Clearing first leaves the found column as the only selected item
                                // in its list.
                                parent.SelectedItems.Clear();
                                item.IsSelected = true;
                                item.BringIntoView();
                                _lastSearchedColumn = col;
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
