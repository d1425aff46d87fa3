/*
 * Shows inventory items on one of two maps: a GIS map and a Google map, each created on first use,
 * with Map exposing whichever one MapType selects. Reloads come from four places: switching the
 * map type, the view becoming active, the item list being replaced, and changes to certain map
 * settings. Each reload goes through LoadInventoryItems and the shared _loadAggregator. Selection
 * changes in the project detail are only pushed to the map as selection, without a reload, while
 * LoadInventoryItem just records the position that drives Counter and previous/next navigation.
 * Dispose removes the maps, GPS and outside subscriptions, then clears Parent, which is what
 * Disposed checks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using iSiMAN5.App;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Map.Gps;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Project.Detail;
using log4net;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using TableColumn = iSiMAN5.App.Controls.TableColumn;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    internal class MapViewModel : InventoryItemViewBase
    {
        /// <summary>
        /// Every LoadInventoryItems run goes through this one instance, so reloads fired by the
        /// different event handlers all pass through the same Run call.
        /// </summary>
        private readonly EventAggregator _loadAggregator = new EventAggregator(0);

        /// <summary>
        /// Position and total from the last LoadInventoryItem call; together they drive Counter,
        /// CanPrevious and CanNext.
        /// </summary>
        private int _firstSelectedInventoryItemIndex;
        private int _loadedInventoryItemCount;
        /// <summary>
        /// Work whose tag SelectWorkTag last asked to show; set only by that method in this class.
        /// </summary>
        internal Guid? _selectTagWorkGuid;

        /// <summary>
        /// Creates the GPS manager and the detached window model, fills the map type choices, and
        /// subscribes to the list, project detail and settings. Dispose detaches those three
        /// subscriptions again.
        /// </summary>
        public MapViewModel(IDatabase database, InventoryItemDetailViewModel parent) : base(database, parent)
        {
            GpsManager = new GpsManager(this);
            _detachedViewModel = new DetachedViewModel(this);
            _detachedViewModel.WindowClosed += DetachedWindowClosed;
            LocalizationHelper.Localize(_detachedViewModel, "MapWindowTitle", nameof(DetachedViewModel.Title), Project.Name);

            ListBoxTextItem<MapTypes> gis = new ListBoxTextItem<MapTypes> { Value = MapTypes.GIS };
            LocalizationHelper.Localize(gis, "GIS");

            ListBoxTextItem<MapTypes> google = new ListBoxTextItem<MapTypes> { Value = MapTypes.Google };
            LocalizationHelper.Localize(google, "GoogleMaps");
            LocalizationHelper.Localize(google, "GoogleMapsTooltip", nameof(google.ToolTip));

            MapTypesList = new List<ListBoxTextItem<MapTypes>>
            {
                gis,
                google,
            };

            // Handles this instance's own property changes. A new map type activates that map and
            // reloads. Becoming active applies the GPS setting, activates the current map and
            // reloads with navigation. Closing the tools returns focus to the GIS map control, but
            // only while it is the shown map.
            PropertyChanged += async (o, e) =>
            {
                if (e.PropertyName == nameof(MapType))
                {
                    await ChangeMapType();
                }
                else if (e.PropertyName == nameof(IsActive) && IsActive)
                {
                    GpsManager.IsEnabled = Program.Settings.MapGpsEnabled;
                    await Map.Activate();
                    await LoadInventoryItems(true);
                }
                else if (e.PropertyName == nameof(ToolsOpened) && !ToolsOpened && Map == GisMap)
                {
                    GisMap.FocusMapControl();
                }
            };

            ProjectDetail.InventoryItemListControl.PropertyChanged += InventoryItemListControl_PropertyChanged;
            ProjectDetail.PropertyChanged += ProjectDetail_PropertyChanged;
            Program.Settings.PropertyChanged += Settings_PropertyChanged;
        }

        public override InventoryItemViewType ViewType => InventoryItemViewType.Map;

        public ProjectDetailViewModel ProjectDetail => Parent.Parent;

        public ProjectDto Project => ProjectDetail.Project;

        public List<LevelDto> LevelsToDisplay => ProjectDetail.LevelsToDisplay;

        private string _counter;

        /// <summary>
        /// Text such as "3 / 10", or null when nothing is loaded; the ordinal comparison avoids
        /// raising a change for equal text.
        /// </summary>
        public string Counter
        {
            get => _counter;
            private set
            {
                if (string.Equals(_counter, value, StringComparison.Ordinal))
                {
                    return;
                }
                _counter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fixed list of the two map choices, built once in the constructor.
        /// </summary>
        private List<ListBoxTextItem<MapTypes>> _mapTypesList;

        public List<ListBoxTextItem<MapTypes>> MapTypesList
        {
            get => _mapTypesList;
            private set
            {
                if (Equals(MapTypesList, value))
                {
                    return;
                }
                _mapTypesList = value;
                OnPropertyChanged();
            }
        }

        private MapTypes _mapType;

        /// <summary>
        /// Map is announced before MapType, so bindings to Map already see the new map when the
        /// constructor's handler reacts to MapType and runs ChangeMapType.
        /// </summary>
        public MapTypes MapType
        {
            get => _mapType;
            set
            {
                if (_mapType == value)
                {
                    return;
                }

                _mapType = value;
                OnPropertyChanged(nameof(Map));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The default MapType value is 0, which is GIS, so the GIS map is shown until the type
        /// changes; a value outside the enum gives null.
        /// </summary>
        public MapControlBase Map
        {
            get
            {
                switch (MapType)
                {
                    case MapTypes.GIS:
                        return GisMap;
                    case MapTypes.Google:
                        return GoogleMap;
                    default:
                        return null;
                }
            }
        }

        private GisViewModel _gisMap;

        /// <summary>
        /// Created on first access; once disposed, Dispose has cleared the field and Disposed stops
        /// it being re-created, so this returns null.
        /// </summary>
        public GisViewModel GisMap
        {
            get
            {
                if (_gisMap == null && !Disposed)
                {
                    _gisMap = new GisViewModel(Database, this);
                }

                return _gisMap;
            }
        }

        /// <summary>
        /// Starts true to match the default GIS map type; ChangeMapType keeps it and GoogleActive
        /// mutually exclusive.
        /// </summary>
        private bool _gisActive = true;

        public bool GisActive
        {
            get => _gisActive;
            private set
            {
                if (_gisActive == value)
                {
                    return;
                }
                _gisActive = value;
                OnPropertyChanged();
            }
        }

        private GoogleViewModel _googleMap;

        /// <summary>
        /// Same lazy creation and disposed rule as GisMap.
        /// </summary>
        public GoogleViewModel GoogleMap
        {
            get
            {
                if (_googleMap == null && !Disposed)
                {
                    _googleMap = new GoogleViewModel(Database, this);
                }

                return _googleMap;
            }
        }

        private bool _googleActive;

        public bool GoogleActive
        {
            get => _googleActive;
            private set
            {
                if (_googleActive == value)
                {
                    return;
                }
                _googleActive = value;
                OnPropertyChanged();
            }
        }

        private bool _toolsOpened;

        public bool ToolsOpened
        {
            get => _toolsOpened;
            set
            {
                if (_toolsOpened == value)
                {
                    return;
                }
                _toolsOpened = value;
                OnPropertyChanged();
            }
        }

        private List<DataItem> _dataItems;

        /// <summary>
        /// Built from Project on first access and cached for the life of this instance; later
        /// changes to the project's data items are not picked up.
        /// </summary>
        public List<DataItem> DataItems
        {
            get
            {
                if (_dataItems == null)
                {
                    _dataItems = DataItemHelper.GetDataItems(Project);
                }
                return _dataItems;
            }
        }

        private GpsManager _gpsManager;

        public GpsManager GpsManager
        {
            get => _gpsManager;
            set
            {
                if (Equals(_gpsManager, value))
                {
                    return;
                }
                _gpsManager = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Dispose sets Parent to null, so this turns true only after disposal.
        /// </summary>
        public bool Disposed => Parent == null;

        /// <summary>
        /// Reads the current index before clearing a multi-selection, then selects the item above.
        /// Example: at index 4 with three items selected, the selection is cleared and index 3 is
        /// selected. CanPrevious keeps the index from dropping below 0.
        /// </summary>
        public void Previous()
        {
            if (CanPrevious)
            {
                int inventoryItemIndex = Parent.Parent.InventoryItemListControl.SelectedIndex;
                if (Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Count > 1)
                {
                    Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Clear();
                }
                Parent.Parent.InventoryItemListControl.SelectedIndex = inventoryItemIndex - 1;
            }
        }

        /// <summary>
        /// False at the first item or when nothing is loaded; for example, index 0 of 10 gives
        /// false.
        /// </summary>
        public bool CanPrevious => _loadedInventoryItemCount > 0 && _firstSelectedInventoryItemIndex > 0;

        /// <summary>
        /// Mirror of Previous that moves one item down, guarded by CanNext.
        /// </summary>
        public void Next()
        {
            if (CanNext)
            {
                int inventoryItemIndex = Parent.Parent.InventoryItemListControl.SelectedIndex;
                if (Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Count > 1)
                {
                    Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Clear();
                }
                Parent.Parent.InventoryItemListControl.SelectedIndex = inventoryItemIndex + 1;
            }
        }

        /// <summary>
        /// With count 10, index 9 gives false; with count 0 it is false whatever the index.
        /// </summary>
        public bool CanNext => _loadedInventoryItemCount > 0 && _firstSelectedInventoryItemIndex < _loadedInventoryItemCount - 1;

        /// <summary>
        /// Toggles between Top and Bottom; any other dock value becomes Top.
        /// </summary>
        public void ToolbarDock()
        {
            if (Program.Settings.MapViewToolbarDock == Dock.Top)
            {
                Program.Settings.MapViewToolbarDock = Dock.Bottom;
            }
            else
            {
                Program.Settings.MapViewToolbarDock = Dock.Top;
            }
        }

        /// <summary>
        /// Does not touch the map; it only records the position and updates Counter and navigation.
        /// Example: index 2 of 5 gives "3 / 5". While loading is suspended, the previous counter
        /// and navigation state stay as they were.
        /// </summary>
        public override Task LoadInventoryItem(InventoryItemDto firstSelectedInventoryItem, List<InventoryItemDto> allSelectedInventoryItems, int index, int count)
        {
            if (Parent.Parent.InventoryItemLoadingSuspended)
            {
                return Task.CompletedTask;
            }
            _firstSelectedInventoryItemIndex = index;
            _loadedInventoryItemCount = count;
            if (_loadedInventoryItemCount == 0)
            {
                Counter = null;
            }
            else
            {
                Counter = $"{_firstSelectedInventoryItemIndex + 1} / {_loadedInventoryItemCount}";
            }
            OnPropertyChanged(nameof(CanPrevious));
            OnPropertyChanged(nameof(CanNext));

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the first item matching both table and column, or null when none does.
        /// </summary>
        public DataItem GetDataItem(TableColumn.Tables table, string columnName)
        {
            return DataItems.FirstOrDefault(x => x.DatabaseTable == table && x.DatabaseColumnName == columnName);
        }

        /// <summary>
        /// A null or empty id returns null without searching.
        /// </summary>
        public DataItem GetDataItem(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            return DataItems.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Makes sure the tag can be seen: tree markers are switched on, and tag visibility is
        /// raised to SelectedOnly only when it was NotVisible. Any other visibility setting is left
        /// as it is.
        /// </summary>
        public void SelectWorkTag(Guid workGuid)
        {
            _selectTagWorkGuid = workGuid;

            if (!GisMap.Tools.TreeMarkersVisible)
            {
                GisMap.Tools.TreeMarkersVisible = true;
            }

            if (Program.Settings.MapTreeWorkTagVisibility == App.Controls.Map.TagVisibilityMode.Hide)
            {
                Program.Settings.MapTreeWorkTagVisibility = App.Controls.Map.TagVisibilityMode.ShowSelected;
            }
        }

        /// <summary>
        /// Adds the tag to the GIS map even when the Google map is the one shown, then applies the
        /// same visibility rules as SelectWorkTag.
        /// </summary>
        public void AddWorkTag(Guid workGuid)
        {
            GisMap.AddWorkTag(workGuid);

            if (!GisMap.Tools.TreeMarkersVisible)
            {
                GisMap.Tools.TreeMarkersVisible = true;
            }

            if (Program.Settings.MapTreeWorkTagVisibility == App.Controls.Map.TagVisibilityMode.Hide)
            {
                Program.Settings.MapTreeWorkTagVisibility = App.Controls.Map.TagVisibilityMode.ShowSelected;
            }
        }

        /// <summary>
        /// Does nothing while loading is suspended or while the view is neither active nor
        /// detached. Otherwise StartLoading and StopLoading bracket the run even when it fails, and
        /// errors are logged, not rethrown.
        /// </summary>
        public async Task LoadInventoryItems(bool navigate)
        {
            if (ProjectDetail.InventoryItemLoadingSuspended || (!IsActive && !Detached))
            {
                return;
            }
            await _loadAggregator.Run(async () =>
            {
                try
                {
                    StartLoading();
                    // With no levels to show, the map gets nulls for items, selection and filter
                    // matches, and navigate is still passed on.
                    if (LevelsToDisplay.Count > 0)
                    {
                        // The queries and the conversion to DTOs run on a thread-pool thread, and
                        // the Map call is made from there too.
                        await Task.Run(async () =>
                        {
                            List<Guid> invGuids = null;
                            List<Guid> levelGuids = LevelsToDisplay.Select(y => y.Guid).ToList();
                            IQueryable<Data.Models.InventoryItem> query = Repository.GetQueryable<Data.Models.InventoryItem>().Where(x => levelGuids.Contains(x.LevelGuid));
                            IQueryable<Work> worksQuery = Repository.GetQueryable<Work>();
                            // Map decides which columns are fetched, so the GIS and Google maps
                            // can load different data.
                            IList<IDataItem> columnsToLoad = Map.GetColumnsToLoad();

                            // With a filter set, a first query loads only the Guid column of the
                            // matching items into invGuids. If the show-all setting is off, the
                            // main query is narrowed to those items. If it is on, every item on
                            // the levels is loaded and invGuids tells the map which of them match.
                            if (ProjectDetail.FilterSetup.IsFilterSet)
                            {
                                IQueryable<Data.Models.InventoryItem> queryByFilter = ProjectDetail.FilterSetup.ApplyFilter(query);
                                using (DataSet resFiltered = await Database.Queries.GetInventoryItemTableData(queryByFilter.Select(x => x.Guid), null, ProjectDetail.FilterSetup.GetQueryFilter(), columnsToLoad.Where(x => x.DatabaseColumnName == nameof(Data.Models.InventoryItem.Guid)).Select(x => x.GetQueryOptions()).ToList(), true))
                                {
                                    invGuids = resFiltered.Tables[0].AsEnumerable().Select(x => x["Guid"].ConvertDbValue<Guid>()).ToList();
                                    if (!Program.Settings.MapTreeMarkersFilterShowAll)
                                    {
                                        query = queryByFilter;
                                    }
                                }
                                queryByFilter = null;
                            }

                            // Main load: all columns Map asked for, plus work guids. The filter is
                            // passed only when the show-all setting is off, matching the narrowing
                            // above.
                            using (DataSet res = await Database.Queries.GetInventoryItemTableData(query.Select(x => x.Guid), worksQuery.Select(x => x.Guid), Program.Settings.MapTreeMarkersFilterShowAll ? null : ProjectDetail.FilterSetup.GetQueryFilter(), columnsToLoad.Select(x => x.GetQueryOptions()).ToList(), true))
                            {
                                // The DTOs are built against the project's levels. The map then
                                // gets the items, the current selection, the filter matches (null
                                // when no filter is set) and the navigate flag.
                                List<InventoryItemTableDto> items = InventoryItemTableDto.FromDataSet(res, columnsToLoad, Project, ProjectDetail.LevelsControl.Levels.ToList(), false);
                                Map.LoadInventoryItems(items, ProjectDetail.SelectedInventoryItems, invGuids, navigate);
                            }
                        });
                    }
                    else
                    {
                        Map.LoadInventoryItems(null, null, null, navigate);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                finally
                {
                    StopLoading();
                }
            });
        }

        /// <summary>
        /// ProjectDetail is read through Parent, so the handlers must be removed before Parent is
        /// cleared, or the lookups would throw. GPS is turned off before its manager is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (_gisMap != null)
                {
                    _gisMap.Dispose();
                    _gisMap = null;
                }

                if (_googleMap != null)
                {
                    _googleMap.Dispose();
                    _googleMap = null;
                }

                GpsManager.IsEnabled = false;
                GpsManager.Dispose();

                Program.Settings.PropertyChanged -= Settings_PropertyChanged;
                ProjectDetail.InventoryItemListControl.PropertyChanged -= InventoryItemListControl_PropertyChanged;
                ProjectDetail.PropertyChanged -= ProjectDetail_PropertyChanged;

                Parent = null;
            }
        }

        /// <summary>
        /// Uses the same gate as LoadInventoryItems. It only moves the map's selection, with no
        /// reload, and any error is logged.
        /// </summary>
        private void SetInventoryItemsSelection()
        {
            try
            {
                if (ProjectDetail.InventoryItemLoadingSuspended || (!IsActive && !Detached))
                {
                    return;
                }
                Map.SetInventoryItemsSelection(ProjectDetail.SelectedInventoryItems);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Clears both flags first, so at most one is true afterwards; then activates the chosen
        /// map and reloads with navigation.
        /// </summary>
        private async Task ChangeMapType()
        {
            GisActive = false;
            GoogleActive = false;
            switch (MapType)
            {
                case MapTypes.GIS:
                    GisActive = true;
                    break;
                case MapTypes.Google:
                    GoogleActive = true;
                    break;
            }
            await Map.Activate();
            await LoadInventoryItems(true);
        }

        /// <summary>
        /// The listed label, legend and show-all settings change what is loaded or drawn, so they
        /// reload with navigate false, unlike the activation and list-change paths.
        /// </summary>
        private async void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Program.Settings.MapTreeMarkersFilterShowAll):
                case nameof(Program.Settings.MapTreeMarkersLabelItems):
                case nameof(Program.Settings.MapTreeMarkersLegendColors):
                case nameof(Program.Settings.MapTreeWorkTagLabelItems):
                case nameof(Program.Settings.MapTreeWorkTagLegendColors):
                case nameof(Program.Settings.GMTreeMarkersLabelItems):
                case nameof(Program.Settings.GMTreeMarkersFilterShowAll):
                    await LoadInventoryItems(false);
                    break;
            }
        }

        /// <summary>
        /// Replacing the list's items reloads the map with navigation.
        /// </summary>
        private async void InventoryItemListControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProjectDetail.InventoryItemListControl.InventoryItems))
            {
                await LoadInventoryItems(true);
            }
        }

        /// <summary>
        /// Selection changes that arrive while the list is still loading are ignored here; other
        /// selection changes only update the map's selection.
        /// </summary>
        private void ProjectDetail_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case nameof(ProjectDetail.SelectedInventoryItems):
                    if (!ProjectDetail.InventoryItemListControl.Loading)
                    {
                        SetInventoryItemsSelection();
                    }
                    break;
            }
        }

        /// <summary>
        /// GIS is 0, the default value of MapType.
        /// </summary>
        public enum MapTypes
        {
            GIS = 0,
            Google = 1,
        }

        /// <summary>
        /// Calls SwitchDetachState only when closing the window finds the view still detached.
        /// </summary>
        private async void DetachedWindowClosed(object sender, EventArgs e)
        {
            if (Detached)
            {
                await SwitchDetachState();
            }
        }
    }
}
