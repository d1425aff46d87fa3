/*
 * Drives the basic detail panel for one inventory item. Toolbar actions write a GPS fix into the
 * stored item or open the camera through the multimedia view, and the preset members store and
 * reapply the field-group layout. LoadInventoryItem runs when the selection changes: it waits for
 * pending saves, asks CheckLoading on the UI thread whether to proceed, then sets the content type
 * and counter and loads the values. Group events feed back into this class: an ended edit triggers
 * Save, setup changes store the current layout, and validity and change flags are recomputed.
 * Column search steps through SearchedColumns by selecting the matching list box item in the view.
 */
namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using iSiMAN5.App;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Map.Gps;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Settings;
using static iSiMAN5.Data.Extensions;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Interfaces;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.InventoryItem.Detail.Multimedia;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.ViewModels.Project.Detail;
using iSiMAN5.Views.InventoryItem.Detail;
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Geometries.WellKnownText;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Extensions;
using log4net;
using MahApps.Metro.Controls.Dialogs;

    internal partial class BasicViewModel : InventoryItemViewBase, IViewAware
    {
        /// <summary>
        /// Gps action.
        /// </summary>
        public async void Gps()
        {
            // Any failure in the dialogs, repository or save is logged and shown as an error
            // dialog, because nothing awaits this async void handler.
            try
            {
                // Acts only when an actual item is shown, not the empty or nothing-selected
                // content, and a GPS manager exists; otherwise the click does nothing.
                if (ContentType == BasicViewContentTypes.InventoryItem && _loadedInventoryItem != null && GpsManager != null)
                {
                    // A live fix is saved; if GPS is off, the branch below only switches it on, so
                    // a second click is needed to store a position. Other statuses without a
                    // location do nothing.
                    if (GpsManager.Status == GpsStatus.On && GpsManager.HasLocation)
                    {
                        // An item that already has a position is overwritten only after the user
                        // answers Yes; any other answer leaves it unchanged.
                        if (_loadedInventoryItem.HasLocation)
                        {
                            var question = LocalizationHelper.GetLocalized("Messages.OverwriteLocation");
                            var result = await ShowConfirmDialog(LocalizationHelper.GetLocalized("Messages.Question"), question);

                            if (result.Type != DialogResultType.Yes) return;
                        }

                        // The progress dialog is closed in the finally block, so it disappears
                        // even when the save throws.
                        var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.SavingData"));

                        try
                        {
                            // Repository work runs off the UI thread, and the entity is reloaded
                            // by Guid so the write goes to the stored record rather than the
                            // loaded copy.
                            await Task.Run(async () =>
                            {
                                using (var repo = GetRepository())
                                {
                                    var entity = await repo.GetAsync<Data.Models.InventoryItem>(_loadedInventoryItem.Guid);

                                    // A missing record raises ISiManException, whose localized
                                    // message reaches the user through the outer catch.
                                    if (entity == null) throw new ISiManException(LocalizationHelper.GetLocalized("Messages.InventoryItemNotFound"));

                                    // Coordinates are read here, after the confirmation dialog, so
                                    // they are the fix at save time rather than the one checked
                                    // earlier.
                                    var longitute = GpsManager.Longitude.Value;
                                    var latitude = GpsManager.Latitude.Value;

                                    // Single items keep the fix as two decimal coordinates, while
                                    // groups keep an area geometry instead.
                                    if (entity is IInventoryItemSingle inventoryItemSingle)
                                    {
                                        inventoryItemSingle.GpsLongitude = (decimal)longitute;
                                        inventoryItemSingle.GpsLatitude = (decimal)latitude;
                                    }
                                    else if (entity is IInventoryItemGroup inventoryItemGroup)
                                    {
                                        // The point is built longitude first (x) then latitude
                                        // (y), matching the WGS 84 order of EPSG:4326, and a
                                        // square of the given size is created around it.
                                        var square = new Mapsui.Geometries.Point(longitute, latitude).CreateSquare(5.0, 4326);

                                        // The square is stored as well-known binary rendered as a
                                        // hex string.
                                        inventoryItemGroup.GroupGeometry = square.AsBinary().ToHexString();
                                    }

                                    // The save comes before the list update, so the list is
                                    // refreshed from the persisted entity.
                                    await repo.SaveAsync();
                                    
                                    Parent.Parent.InventoryItemListControl.UpdateLocationData(entity);
                                }
                            });
                        }
                        finally
                        {
                            pd.CloseDialog();
                        }
                    }
                    else if (GpsManager.Status == GpsStatus.Off)
                    {
                        // Both the manager and the stored setting are switched on, so the
                        // preference is kept in Program.Settings as well.
                        GpsManager.IsEnabled = true;
                        Program.Settings.MapGpsEnabled = true;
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
        /// Camera action.
        /// </summary>
        public async void Camera()
        {
            try
            {
                // The as-cast gives null when the multimedia view is missing or of another type,
                // and then the camera is not opened.
                var multimediaViewModel = Parent.GetView(InventoryItemViewType.Multimedia) as MultimediaViewModel;

                if (ContentType == BasicViewContentTypes.InventoryItem && _loadedInventoryItem != null && multimediaViewModel != null)
                {
                    await multimediaViewModel.OpenCamera(_loadedInventoryItem, ParentWindow, false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        private string _presetName;
        private string _newPresetName;
        private SortedObservableCollection<ViewPreset> _presets;
        private ViewPreset _selectedPreset;

        /// <summary>
        /// Backed by _presetName. The ordinal comparison makes a case-only edit count as a change, and
        /// CanSavePreset is raised so the save command enables once the text is non-empty.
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

                OnPropertyChanged(nameof(CanSavePreset));
                OnPropertyChanged(nameof(PresetName));
            }
        }
        
        /// <summary>
        /// Backed by _newPresetName; it notifies only itself and no command depends on it here.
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

                OnPropertyChanged(nameof(NewPresetName));
            }
        }

        /// <summary>
        /// Backed by _presets; assigning the same collection instance raises nothing.
        /// </summary>
        public SortedObservableCollection<ViewPreset> Presets
        {
            get
            {
                return _presets;
            }
            set
            {
                if (Equals(Presets, value))
                {
                    return;
                }

                _presets = value;

                OnPropertyChanged(nameof(Presets));
            }
        }

        /// <summary>
        /// Backed by _selectedPreset; a new selection re-evaluates CanLoadPreset and CanDeletePreset, which
        /// both require a non-null preset.
        /// </summary>
        public ViewPreset SelectedPreset
        {
            get
            {
                return _selectedPreset;
            }
            set
            {
                if (Equals(_selectedPreset, value))
                {
                    return;
                }

                _selectedPreset = value;

                OnPropertyChanged(nameof(CanLoadPreset));
                OnPropertyChanged(nameof(CanDeletePreset));
                OnPropertyChanged(nameof(SelectedPreset));
            }
        }

        public async void SavePreset()
        {
            // The guard also covers the Enter key path, which calls this method directly.
            if (!CanSavePreset) return;

            try
            {
                // The preset is a snapshot of the current group settings from
                // GetGroupsSettings(true) together with the inventory item type.
                var preset = new ViewPreset()
                    {
                        Name = PresetName,
                        Groups = GetGroupsSettings(true),
                        InventoryItemType = InventoryItemType
                    };

                // The preset goes into the in-memory sorted collection first, and SavePresets then
                // persists the whole list.
                Presets.Add(preset);

                SavePresets();

                // Clearing the name disables CanSavePreset until new text is typed; after an
                // exception this is skipped, so the typed name stays.
                PresetName = null;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public bool CanSavePreset => !string.IsNullOrEmpty(PresetName);

        /// <summary>
        /// Enter in the name box behaves like the save button, including its guard.
        /// </summary>
        public void PresetNameEnterPressed()
        {
            SavePreset();
        }

        public async void LoadPreset()
        {
            if (!CanLoadPreset) return;

            try
            {
                // The selected preset's groups are applied before the setup panel closes; if
                // applying throws, the panel stays open.
                ReloadViewSetup(SelectedPreset.Groups);
                ViewSetupOpened = false;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public bool CanLoadPreset => SelectedPreset != null;

        public void PresetItemDoubleClicked()
        {
            LoadPreset();
        }

        public async void DeletePreset()
        {
            if (!CanDeletePreset) return;

            try
            {
                // The preset is removed only on a Yes answer, and the remaining list is persisted
                // immediately.
                var result = await ShowDeleteDialog(LocalizationHelper.GetLocalized("SelectedPreset"));

                if (result.Type == DialogResultType.Yes)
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

        public bool CanDeletePreset => SelectedPreset != null;

        /// <summary>
        /// Toggles between Top and Bottom; any other stored dock value also becomes Top.
        /// </summary>
        public void ToolbarDock()
        {
            if (Program.Settings.BasicViewToolbarDock == System.Windows.Controls.Dock.Top)
            {
                Program.Settings.BasicViewToolbarDock = System.Windows.Controls.Dock.Bottom;
            }
            else
            {
                Program.Settings.BasicViewToolbarDock = System.Windows.Controls.Dock.Top;
            }
        }

        /// <summary>
        /// Clears the panel to Empty and resets the groups without reloading any item.
        /// </summary>
        public override void Refresh()
        {
            ContentType = BasicViewContentTypes.Empty;

            ResetGroups();
        }

        /// <summary>
        /// Pending edits are saved before CheckLoading runs; the result of CheckLoading is not used
        /// here.
        /// </summary>
        public override async Task FinalizeWork()
        {
            await Save();

            CheckLoading();
        }

        public override async Task LoadInventoryItem(InventoryItemDto firstSelectedInventoryItem, List<InventoryItemDto> allSelectedInventoryItems, int index, int count)
        {
            try
            {
                // Loading is skipped while suspended either on the grandparent view or locally by
                // _suspendLoading.
                if (Parent.Parent.InventoryItemLoadingSuspended || _suspendLoading) return;

                // Any running save is awaited first, so edits to the current item finish before
                // its fields are replaced.
                await CheckSaving();

                Task<bool> checkLoadingTask = null;

                // The task is assigned inside the lambda, so awaiting it below depends on
                // OnUIThread running the lambda before it returns.
                Execute.OnUIThread(() =>
                {
                    checkLoadingTask = CheckLoading();
                });

                var continueLoading = await checkLoadingTask;

                // When CheckLoading answers false, the previous item stays on screen and nothing
                // below runs.
                if (!continueLoading) return;

                // The reference is cleared so that GPS and camera actions find no item while the
                // new values load.
                _loadedInventoryItem = null;

                var item = firstSelectedInventoryItem;
                _loadedInventoryItemCount = count;
                _loadedInventoryItemIndex = index;

                // Three cases: a count of zero gives Empty with no counter, a null first item
                // gives NothingSelected, and otherwise values load. For example, index 2 of count
                // 5 shows "3 / 5".
                if (_loadedInventoryItemCount == 0)
                {
                    ContentType = BasicViewContentTypes.Empty;
                    Counter = null;
                }
                else if (item == null)
                {
                    ContentType = BasicViewContentTypes.NothingSelected;
                    Counter = $"{_loadedInventoryItemIndex + 1} / {_loadedInventoryItemCount}";
                }
                else
                {
                    Loading = true;

                    // The nothing-selected placeholder is replaced while values load, and the
                    // content becomes InventoryItem only after LoadInventoryItemValues finishes.
                    if (ContentType == BasicViewContentTypes.NothingSelected)
                    {
                        ContentType = BasicViewContentTypes.Empty;
                    }

                    Counter = $"{_loadedInventoryItemIndex + 1} / {_loadedInventoryItemCount}";
                    await LoadInventoryItemValues(item);

                    ContentType = BasicViewContentTypes.InventoryItem;
                }

                // Validity, changes and the total-result alert are recomputed for whatever is now
                // shown; the alert gets null when no item is loaded.
                CheckValidity();
                CheckChanges();

                SetTotalResultAlert(_loadedInventoryItem?.TotalResult);

                // Index and count have changed, so the previous and next commands are
                // re-evaluated.
                OnPropertyChanged(nameof(CanPrevious));
                OnPropertyChanged(nameof(CanNext));
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                // The error dialog is shown on the UI thread, because this method may be
                // continuing on another thread.
                Execute.OnUIThread(async () =>
                {
                    await ShowErrorDialog(ex.Message);
                });
            }

            // Reached after both success and a caught exception; the early returns above all
            // happen before Loading is set.
            Loading = false;
        }

        protected override void Dispose(bool disposing)
        {
            // The handlers are detached and Parent is cleared, so the settings and project detail
            // no longer keep this view model reachable.
            base.Dispose(disposing);

            if (disposing)
            {
                Program.Settings.PropertyChanged -= Settings_PropertyChanged;
                ProjectDetail.PropertyChanged -= ProjectDetail_PropertyChanged;

                Parent = null;
            }
        }

        /// <summary>
        /// Resets the scale to 1, the unscaled factor.
        /// </summary>
        public void ScaleIconClicked()
        {
            Program.Settings.BasicViewScaleFactor = 1;
        }

        public bool SelectWork(Guid workGuid)
        {
            // Returns false when no group item implements IWorkEditor or when that editor cannot
            // select the work.
            return TypeGroup.SelectMany(x => x.Items).FirstOrDefault(x => x is IWorkEditor) is IWorkEditor workList && workList.SelectWork(workGuid);
        }

        public void SelectWorkAfterLoad(Guid workGuid)
        {
            // Only records the Guid in _workToSelect; nothing here selects the work.
            _workToSelect = workGuid;
        }

        /// <summary>
        /// Steps forward through the matches and wraps around. With three matches and the third
        /// last found, index 3 is not below 3, so the first is chosen; a last column no longer in
        /// the list gives IndexOf -1 + 1 = 0, the first.
        /// </summary>
        public void ColumnSearchNext()
        {
            if (string.IsNullOrEmpty(ColumnSearch) || SearchedColumns == null || SearchedColumns.Count <= 0) return;

            var allItems = ActiveGroups.SelectMany(x => x.Items).ToList();
            var col = SearchedColumns.First();

            if (_lastSearchedColumn != null)
            {
                var ind = SearchedColumns.IndexOf(_lastSearchedColumn) + 1;

                if (ind < SearchedColumns.Count)
                {
                    col = SearchedColumns[ind];
                }
            }

            // Only list box items currently present in the view's visual tree are searched;
            // without one, nothing is selected and _lastSearchedColumn stays unchanged.
            var item = _view.SetupItems.FindVisualChildren<ListBoxItem>().FirstOrDefault(x => x.DataContext == col);

            if (item != null)
            {
                var list = item.FindParent<ListBox>();

                if (list != null)
                {
                    // Other selections are cleared so only the match is highlighted before it is
                    // scrolled into view.
                    list.SelectedItems.Clear();
                    item.IsSelected = true;
                    item.BringIntoView();

                    _lastSearchedColumn = col;
                }
            }
        }

        /// <summary>
        /// Steps backward and wraps to the last match; a last column not in the list gives IndexOf
        /// -1 - 1 = -2, so the last is chosen.
        /// </summary>
        public void ColumnSearchPrevious()
        {
            if (string.IsNullOrEmpty(ColumnSearch) || SearchedColumns == null || SearchedColumns.Count <= 0) return;

            var allItems = ActiveGroups.SelectMany(x => x.Items).ToList();
            var col = SearchedColumns.Last();

            if (_lastSearchedColumn != null)
            {
                var ind = SearchedColumns.IndexOf(_lastSearchedColumn) - 1;

                if (ind >= 0)
                {
                    col = SearchedColumns[ind];
                }
            }

            var item = _view.SetupItems.FindVisualChildren<ListBoxItem>().FirstOrDefault(x => x.DataContext == col);

            if (item != null)
            {
                var list = item.FindParent<ListBox>();

                if (list != null)
                {
                    list.SelectedItems.Clear();
                    item.IsSelected = true;
                    item.BringIntoView();

                    _lastSearchedColumn = col;
                }
            }
        }

        /// <summary>
        /// Executed when a group property changed
        /// </summary>
        private void GroupPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is cast directly, so this handler must only be attached to
            // InventoryItemBasicViewGroup instances.
            var group = (InventoryItemBasicViewGroup)sender;

            switch (e.PropertyName)
            {
                case nameof(InventoryItemBasicViewGroup.IsValid):
                case nameof(InventoryItemBasicViewGroup.Errors):
                    CheckValidity();
                    break;

                // One group with changes marks the whole view changed at once; when a group clears
                // its flag, CheckChanges rescans, since other groups may still hold changes.
                case nameof(InventoryItemBasicViewGroup.HasChanges):
                    if (group.HasChanges)
                    {
                        HasChanges = true;
                    }
                    else
                    {
                        CheckChanges();
                    }
                    break;
            }
        }

        /// <summary>
        /// Executed when an item is added to a group collection
        /// </summary>
        private void GroupCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions store the view setup; removals and moves do not.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // store actual view setup
                SaveCurrentViewSetup();
            }
        }

        /// <summary>
        /// Executed when group setup changed
        /// </summary>
        private void GroupSetupChanged(object sender, EventArgs e)
        {
            SaveCurrentViewSetup();
        }

        /// <summary>
        /// Executed when any element in group is changed
        /// </summary>
        private async void GroupEditEnd(object sender, EventArgs e)
        {
            // Every ended edit in any group triggers a save.
            await Save();
        }

        private async void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A culture change reloads the item only while the view is active, but always updates
            // the diameter and circumference visibility.
            if (e.PropertyName == nameof(Program.Settings.Culture))
            {
                if (IsActive)
                {
                    await ReloadInventoryItem();
                }

                UpdateDiamCircVisibility();
            }
            else if (e.PropertyName == nameof(Program.Settings.UserViewPresets))
            {
                // While _presetsSaving is set, changes to UserViewPresets do not reload the preset
                // list.
                if (!_presetsSaving)
                {
                    LoadPresets();
                }
            }
            else if (e.PropertyName == nameof(Program.Settings.CustomizeStandardView))
            {
                // Unlike the culture case, the item is reloaded even when the view is inactive,
                // after setup is enabled to match the setting and the groups are reset.
                SetupEnabled = Program.Settings.CustomizeStandardView;

                ResetGroups();

                await ReloadInventoryItem();
            }
        }

        private void ProjectDetail_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only AutoInspectionDate affects CanInspectedNow, so other project detail changes are
            // ignored.
            if (e.PropertyName == nameof(ProjectDetail.AutoInspectionDate))
            {
                OnPropertyChanged(nameof(CanInspectedNow));
            }
        }
    }
}
