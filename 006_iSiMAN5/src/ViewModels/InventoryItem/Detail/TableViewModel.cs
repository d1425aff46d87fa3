/*
 * View model behind the inventory item table. It holds the loaded rows, the grid's collection view
 * and the user's selection, and keeps them in step with the parent project screen. The constructor
 * attaches one PropertyChanged handler that reacts to this object's own properties. A newly
 * attached collection view gets its sort comparers and a one-time default sort. A new
 * SelectedIndex is resolved to the first selected row. A new display type rebuilds the columns and
 * reloads the rows while keeping the project's selection. Commands such as New, Delete and Plus
 * check their Can guard, call ProjectDetail and then reload the rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Tools;
using iSiMAN5.App;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Map.Gps;
using iSiMAN5.App.Controls.Map.Layers;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Project.Detail;
using Mapsui;
using Mapsui.Providers;
using Mapsui.UI.Wpf;
using Mapsui.Utilities;
using MaterialDesignThemes.Wpf;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using InventoryItemTableDto = iSiMAN5.App.Model.Dto.TableView.InventoryItemTableDto;
using Execute = Caliburn.Micro.Execute;

namespace iSiMAN5.ViewModels.InventoryItem.Detail {
    internal partial class TableViewModel : InventoryItemViewBase, Caliburn.Micro.IViewAware {
        #region Nested types, enums and delegates

        #endregion



        #region Constructor, destructor, initialization

        /// <summary>
        /// ProjectDetail is Parent?.Parent, and it is dereferenced further down, so the given
        /// parent must already have its own parent set when this runs.
        /// </summary>
        public TableViewModel(iSiMAN5.Data.Databases.IDatabase database, InventoryItemDetailViewModel parent) : base(database, parent) {
            // The timer's Elapsed event fires on a thread-pool thread, so SaveViewSetup is
            // marshalled to the UI thread. AutoReset is false, so each Start gives a single save
            // two seconds later.
            _setupTimer.Elapsed += (o, e) => Execute.OnUIThread(() => SaveViewSetup(

            ));

            // A missing setting falls back to the enum's default value. The PropertyChanged
            // handler is attached only after this line, so this assignment neither writes the
            // setting back nor reloads rows.
            this.DisplayType = Program.Settings.TableViewDisplayType.GetValueOrDefault();

            // Presets stay ordered by name through _comparer, so new or renamed presets sort
            // themselves.
            Presets = new SortedObservableCollection<ViewPreset>(Comparer<ViewPreset>.Create((x, y) => _comparer.Compare(x.Name, y.Name)));
            
            

            // A single async handler dispatches on the property name. Only the DisplayType branch
            // awaits; the other branches run synchronously.
            PropertyChanged += async (o, e) => {
                if(e.PropertyName == nameof(this.InventoryItemTableView) && InventoryItemTableView != null) {
                    // Each newly assigned view updates DisplayedRowsCount whenever its rows
                    // change, and the count is also set once right away.
                    InventoryItemTableView.CollectionChanged += (oo, ee) => this.SetDisplayedRowsCount();
                    SetDisplayedRowsCount();

                    var columns = GetInventoryItemColumns();
                    // Only columns that define a SortComparer add their GridSortComparer to the
                    // view. The others sort by the view's default comparison.
                    columns.Where(x => x.SortComparer != null).ForEach(x => InventoryItemTableView.SortComparers.Add(x.GridSortComparer));

                    // The default sort is applied once per instance. Later views keep whatever
                    // sorting the grid itself carries.
                    if(!_tableViewInitialized) {
                        // The first enabled column flagged DefaultSorting wins; otherwise the
                        // first enabled column is used. With no enabled column, no sort is added.
                        // The SortDescription keeps its default ascending direction.
                        var defSort = columns.FirstOrDefault(x => x.DefaultSorting && x.IsEnabled) ?? columns.FirstOrDefault(x => x.IsEnabled);
                        if(defSort != null) {
                            InventoryItemTableView.SortDescriptions.Add(new SortDescription {
                                PropertyName = defSort.ValueName
                            });
                        }

                        // This flag also gates the selection handler below, so selection changes
                        // made before the first view exists are not forwarded to the project
                        // screen.
                        _tableViewInitialized = true;
                    }

                } else if(e.PropertyName == nameof(this.FirstSelectedInventoryItem)) {
                    // When nothing is selected, null is passed on.
                    ProjectDetail.LevelsControl.HighlightLevel(FirstSelectedInventoryItem?.LevelGuid);

                } else if(e.PropertyName == nameof(this.SelectedIndex)) {
                    // A negative index or a missing view means no row is selected.
                    if(SelectedIndex < 0 || InventoryItemTableView == null)
                        FirstSelectedInventoryItem = null;

                    else if(InventoryItemTableView.TopLevelGroup != null) {
                        // In a grouped view, DisplayElements also contain group headers, so an
                        // index that lands on a header gives null rather than a row. An index past
                        // the end also gives null.
                        if(SelectedIndex < InventoryItemTableView.TopLevelGroup.DisplayElements.Count)
                            FirstSelectedInventoryItem = (InventoryItemTableView.TopLevelGroup.DisplayElements[SelectedIndex] as RecordEntry)?.Data as InventoryItemTableDto;
                        else
                            FirstSelectedInventoryItem = null;
                    } else {
                        // Without grouping, the index maps straight to a record.
                        FirstSelectedInventoryItem = InventoryItemTableView.GetRecordAt(SelectedIndex)?.Data as InventoryItemTableDto;
                    }

                } else if(e.PropertyName == nameof(this.DisplayType)) {
                    // The choice is stored in the settings, so the next instance starts with it
                    // (see the constructor's first assignment).
                    Program.Settings.TableViewDisplayType = DisplayType;
                    // The project's selection is captured before the rows are cleared and the
                    // columns rebuilt, then written back, so the selection held by the project
                    // screen survives the rebuild before the reload.
                    var selectedGuids = ProjectDetail.SelectedInventoryItems;
                    InventoryItems = null;
                    this.SetGridColumns();
                    ProjectDetail.SelectedInventoryItems = selectedGuids;
                    await this.LoadInventoryItems(

                    );
                } else if (e.PropertyName == nameof(this.SelectedPreset)) {
                    // Selecting a preset copies its name into the rename box; clearing the
                    // selection empties the box.
                    if (SelectedPreset != null)
                        NewPresetName = SelectedPreset.Name;
                    else NewPresetName = null;
                } else if (e.PropertyName == nameof(this.NewPresetName)) {
                    // The name check keeps the copy made just above from saving an unchanged
                    // preset. Example: selecting preset "A" sets NewPresetName to "A", the names
                    // match and no save happens; typing "B" renames the preset and saves.
                    if (SelectedPreset != null && SelectedPreset.Name != NewPresetName) {
                        SelectedPreset.Name = NewPresetName;
                        SavePresets();
                    }
                } else if(e.PropertyName == nameof(this.ColumnSearch) || e.PropertyName == nameof(this.ColumnEqualsSearch)) {
                    // The cached search results and the last searched column are dropped, so
                    // SearchedColumns recomputes on its next read.
                    _searchedColumns = null;
                    _lastSearchedColumn = null;
                }
            };

            // The count property re-raises every Can guard that depends on the selection.
            this.SelectedInventoryItems.CollectionChanged += (o, e) => {
                if(!this._tableViewInitialized)
                    return;

                this.SelectedInventoryItemsCount = this.SelectedInventoryItems.Count;

                // Several grid rows can carry the same item Guid, as CanCopy and CanPlus assume,
                // so the project screen gets each Guid once.
                if(this.ProjectDetail != null)
                    this.ProjectDetail.SelectedInventoryItems =
                        this.SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).Guid).Distinct().ToList();
            };

            // These subscriptions let the table react to changes made on the project screen, in
            // its filter setup and in the global settings.
            ProjectDetail.PropertyChanged += ProjectDetail_PropertyChanged;

            ProjectDetail.FilterSetup.FilterChanged += FilterSetup_FilterChanged;
            Program.Settings.PropertyChanged += Settings_PropertyChanged;

            LoadPresets();

        }

        



        #endregion



        #region ViewModel properties

        private readonly EventAggregator _loadAggregator = new EventAggregator();
        /// <summary>
        /// Initial count 1 and maximum 1, so at most one caller holds it at a time.
        /// </summary>
        private readonly SemaphoreSlim _setupSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Single-shot two-second delay; restarting it before it fires postpones the save.
        /// </summary>
        private readonly System.Timers.Timer _setupTimer = new System.Timers.Timer(2000) { AutoReset = false };

        private bool _tableViewInitialized;
        private bool _presetsSaving;

        /// <summary>
        /// Both levels are null-propagated, so this yields null while either parent is missing.
        /// </summary>
        public ProjectDetailViewModel ProjectDetail => Parent?.Parent;
        public ProjectDto Project => ProjectDetail?.Project;

        private bool _saving;

        private ObservableCollection<InventoryItemTableDto> _inventoryItems = new ObservableCollection<InventoryItemTableDto>();
        public ObservableCollection<InventoryItemTableDto> InventoryItems {
            get => _inventoryItems;
            set {
                // Comparison is by reference, so assigning the same collection instance raises
                // nothing. Setting null is how the display-type switch clears the rows.
                if(Equals(InventoryItems, value))
                    return;

                _inventoryItems = value;
                OnPropertyChanged();
            }
        }

        private RangeObservableCollection<object> _selectedInventoryItems = new RangeObservableCollection<object>();

        public RangeObservableCollection<object> SelectedInventoryItems {
            get => _selectedInventoryItems;
            set {
                // A new selection collection re-raises the Can guards that read it, besides its
                // own change.
                if(Equals(SelectedInventoryItems, value))
                    return;

                _selectedInventoryItems = value;
                OnPropertyChanged(nameof(this.CanCopy));
                OnPropertyChanged(nameof(this.CanPlus));
                OnPropertyChanged(nameof(this.CanMinus));
                OnPropertyChanged(nameof(this.CanPlusMinus));
                OnPropertyChanged(nameof(this.CanHistory));
                OnPropertyChanged(nameof(this.CanAddToWorkOrder));
                OnPropertyChanged();
            }
        }

        private InventoryItemTableDto _firstSelectedInventoryItem;
        public InventoryItemTableDto FirstSelectedInventoryItem {
            get => _firstSelectedInventoryItem;
            private set {
                // There is no equality check, so every assignment notifies and re-runs the level
                // highlight even for the same row.
                _firstSelectedInventoryItem = value;
                OnPropertyChanged();
            }
        }

        private int _selectedIndex;
        public int SelectedIndex {
            get => _selectedIndex;
            set {
                // -1 means no selection; the handler in the constructor turns the index into
                // FirstSelectedInventoryItem.
                if(_selectedIndex == value)
                    return;

                _selectedIndex = value;
                OnPropertyChanged();
            }
        }

        private List<LevelDto> _levelsToDisplay = new List<LevelDto>();

        /// <summary>
        /// New, Copy, Plus, Minus and the other guards listed require exactly one displayed level,
        /// so a change here re-raises them.
        /// </summary>
        private List<LevelDto> LevelsToDisplay {
            get => _levelsToDisplay;
            set {
                if(Equals(LevelsToDisplay, value))
                    return;

                _levelsToDisplay = value;
                OnPropertyChanged(nameof(this.CanNew));
                OnPropertyChanged(nameof(this.CanCopy));
                OnPropertyChanged(nameof(this.CanPlus));
                OnPropertyChanged(nameof(this.CanMinus));
                OnPropertyChanged(nameof(this.CanPlusMinus));
                OnPropertyChanged(nameof(this.CanResetOrder));
                OnPropertyChanged();
            }
        }

        private int _displayedRowsCount;
        public int DisplayedRowsCount {
            get => _displayedRowsCount;
            private set {
                if(_displayedRowsCount == value)
                    return;

                _displayedRowsCount = value;
                OnPropertyChanged();
            }
        }

        private int _selectedInventoryItemsCount;

        /// <summary>
        /// Mirrors SelectedInventoryItems.Count and is set only from the selection handler, after
        /// initialization. Every guard that depends on having a selection is re-raised.
        /// </summary>
        private int SelectedInventoryItemsCount {
            get => _selectedInventoryItemsCount;
            set {
                if(_selectedInventoryItemsCount == value)
                    return;

                _selectedInventoryItemsCount = value;
                OnPropertyChanged(nameof(this.CanCopy));
                OnPropertyChanged(nameof(this.CanDelete));
                OnPropertyChanged(nameof(this.CanArchive));
                OnPropertyChanged(nameof(this.CanPlus));
                OnPropertyChanged(nameof(this.CanMinus));
                OnPropertyChanged(nameof(this.CanPlusMinus));
                OnPropertyChanged(nameof(this.CanInspectionDate));
                OnPropertyChanged(nameof(this.CanInspectionCycle));
                OnPropertyChanged(nameof(this.CanDiameterCorrect));
                OnPropertyChanged(nameof(this.CanTreeWork));
                OnPropertyChanged(nameof(this.CanHistory));
                OnPropertyChanged(nameof(this.CanMove));
                OnPropertyChanged(nameof(this.CanAddToWorkOrder));
                OnPropertyChanged();
            }
        }

        private ICollectionViewAdv _inventoryItemTableView;

        public ICollectionViewAdv InventoryItemTableView {
            get => _inventoryItemTableView;
            set {
                if(Equals(_inventoryItemTableView, value))
                    return;

                // Assigning a view triggers the sort and row-count setup in the constructor's
                // handler.
                _inventoryItemTableView = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<TableColumnGroup> _columnGroups;

        public ObservableCollection<TableColumnGroup> ColumnGroups {
            get {
                // The column groups are built lazily by InitColumnsSetup on the first read.
                if(_columnGroups == null) {
                    InitColumnsSetup();
                }

                return _columnGroups;
            }
        }

        private Columns _inventoryItemColumns;
        public Columns InventoryItemColumns {
            get => _inventoryItemColumns;
            set {
                if(Equals(_inventoryItemColumns, value))
                    return;

                _inventoryItemColumns = value;
                OnPropertyChanged();
            }
        }

        DisplayTypes _displayType;

        public DisplayTypes DisplayType {
            get => _displayType;
            set {
                if(_displayType == value)
                    return;

                // The dependent column, search and work-order properties are re-raised; the actual
                // reload happens in the constructor's handler.
                _displayType = value;
                OnPropertyChanged(nameof(this.ColumnGroups));
                OnPropertyChanged(nameof(this.SearchedColumns));
                OnPropertyChanged(nameof(this.DisplayTypeIndex));
                OnPropertyChanged(nameof(this.CanAddToWorkOrder));
                OnPropertyChanged();
            }
        }

        public int DisplayTypeIndex {
            // Maps between the enum and its underlying int for index-based controls. The int is
            // cast straight to DisplayTypes, so index 2 selects the member whose value is 2.
            get => (int)this.DisplayType;
            set {
                if(this.DisplayTypeIndex == value)
                    return;

                this.DisplayType = (DisplayTypes)value;
                OnPropertyChanged();
            }
        }

        private bool _viewSetupOpened;

        public bool ViewSetupOpened {
            get => _viewSetupOpened;
            set {
                if(_viewSetupOpened == value)
                    return;

                _viewSetupOpened = value;
                OnPropertyChanged();
            }
        }

        protected iSiMAN5.Views.InventoryItem.Detail.TableView _view;

        public override InventoryItemViewType ViewType => InventoryItemViewType.Table;

        private string _columnSearch;
        public string ColumnSearch {
            get => _columnSearch;
            set {
                // Ordinal comparison, so a change only in letter case still counts as a change and
                // clears the search cache.
                if(string.Equals(_columnSearch, value, StringComparison.Ordinal))
                    return;
                _columnSearch = value;
                OnPropertyChanged(nameof(this.SearchedColumns));
                OnPropertyChanged();
            }
        }

        private bool _columnEqualsSearch;

        public bool ColumnEqualsSearch {
            get => _columnEqualsSearch;
            set {
                if(_columnEqualsSearch == value)
                    return;
                _columnEqualsSearch = value;
                OnPropertyChanged(nameof(this.SearchedColumns));
                OnPropertyChanged();
            }
        }

        private GpsManager _gpsManager;

        public GpsManager GpsManager {
            get {
                // The GPS manager is borrowed from the map view on first use. If that view is not
                // a MapViewModel, null is returned and the lookup is retried on the next read.
                if(_gpsManager == null && (Parent.GetView(InventoryItemViewType.Map) as iSiMAN5.ViewModels.InventoryItem.Detail.Map.MapViewModel) is { } mapViewModel)
                    _gpsManager = mapViewModel.GpsManager;
                return _gpsManager;
            }
        }

        private SfDataGrid WorkGrid {
            get => _workGrid;
            set {
                // Replacing a detail grid re-raises ColumnGroups and SearchedColumns so bindings
                // re-read the columns.
                if(Equals(_workGrid, value))
                    return;

                _workGrid = value;
                OnPropertyChanged(nameof(this.ColumnGroups));
                OnPropertyChanged(nameof(this.SearchedColumns));
                OnPropertyChanged();
            }
        }

        private SfDataGrid PathogenGrid {
            get => _pathogenGrid;
            set {
                if(Equals(_pathogenGrid, value))
                    return;

                _pathogenGrid = value;
                OnPropertyChanged(nameof(this.ColumnGroups));
                OnPropertyChanged(nameof(this.SearchedColumns));
                OnPropertyChanged();
            }
        }

        private SfDataGrid GroupPlantSpeciesGrid {
            get => _groupPlantSpeciesGrid;
            set {
                if (Equals(_groupPlantSpeciesGrid, value))
                    return;

                _groupPlantSpeciesGrid = value;
                OnPropertyChanged(nameof(ColumnGroups));
                OnPropertyChanged(nameof(SearchedColumns));
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Search cache, reset to null whenever ColumnSearch or ColumnEqualsSearch changes.
        /// </summary>
        private List<TableColumn> _searchedColumns;
        private TableColumn _lastSearchedColumn;
        private List<PlantSpeciesDto> _treeSpecies;
        private List<PlantSpeciesDto> _treeGroupSpecies;
        private List<PlantSpeciesDto> _shrubSpecies;
        private List<PlantSpeciesDto> _shrubGroupSpecies;
        private List<TechnologyDto> _treeTechnologies;
        private List<TechnologyDto> _treeGroupTechnologies;
        private List<TechnologyDto> _shrubTechnologies;
        private List<TechnologyDto> _shrubGroupTechnologies;
        private SfDataGrid _workGrid;
        private SfDataGrid _pathogenGrid;
        private SfDataGrid _groupPlantSpeciesGrid;



        private string _presetName;

        private string _newPresetName;

        private SortedObservableCollection<ViewPreset> _presets;

        private ViewPreset _selectedPreset;

        private string _filterFullTextPredicate;

        private List<TableColumn> SearchedColumns {
            get {
                // Only configurable columns are searched, case-insensitively through ToLower. An
                // empty search gives an empty list. Example: "dia" matches a column titled
                // "Diameter" in contains mode, but in equals mode only an exact title such as
                // "diameter" matches.
                if (_searchedColumns == null) {

                    if(string.IsNullOrEmpty(ColumnSearch))
                        _searchedColumns = new List<TableColumn>();
                    else if(ColumnEqualsSearch)
                        _searchedColumns = GetAllColumns().Where(y => y.IsConfigurable && y.Title.ToLower().Equals(ColumnSearch.ToLower())).ToList();
                    else
                        _searchedColumns = GetAllColumns().Where(y => y.IsConfigurable && y.Title.ToLower().Contains(ColumnSearch.ToLower())).ToList();
                    
                }

                return _searchedColumns;
            }
        }
        #endregion



        #region Own methods









        /// <summary>
        /// Async void lets the view call it as an action, so every failure is caught here, logged
        /// and shown in a dialog.
        /// </summary>
        public async void New() {
            if(!this.CanNew)
                return;

            try {
                // The new item goes into the single displayed level that CanNew requires. The
                // warning and the reload run only when ProjectDetail reports success.
                if(await this.ProjectDetail.New(this.LevelsToDisplay.First())) {
                    var mandatoryItemNames = this.Project.GetActiveMandatoryItemNames();
                    // Active mandatory item names are joined with commas into one notification.
                    if(mandatoryItemNames.Count > 0)
                        Program.MainWindowViewModel.Notify(LocalizationHelper.GetLocalized("Messages.MandatoryItemsWarning", string.Join(", ", mandatoryItemNames)));

                    await LoadInventoryItems();
                }
            } catch(Exception e) {
                Log.Error(e);
                await this.ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Creating needs exactly one target level.
        /// </summary>
        public bool CanNew => this.LevelsToDisplay.Count == 1;

        public async Task Copy() {
            if(!this.CanCopy)
                return;

            try {
                // Copies the first selected row's item into the single displayed level.
                if(await this.ProjectDetail.Copy(this.FirstSelectedInventoryItem.Guid, this.LevelsToDisplay.First())) {
                    await LoadInventoryItems();
                }
            } catch(Exception e) {
                Log.Error(e);
                await this.ShowErrorDialog(e.Message);
            }
        }

        public bool CanCopy {
            get {
                // Requires one level and a selection whose rows all share one Guid. Two rows of
                // the same item give true; rows of two different items give false.
                if(this.LevelsToDisplay.Count != 1 || this.SelectedInventoryItemsCount == 0)
                    return false;

                var firstGuid = this.SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).Guid).First();
                return this.SelectedInventoryItems.All(x => ((InventoryItemTableDto)x).Guid == firstGuid);
            }
        }

        public async void Delete() {
            if(!this.CanDelete)
                return;

            try {
                // Each item is deleted once, even when several of its rows are selected. The first
                // selected row's number is passed alongside the list. The false flag separates
                // this from Archive, which passes true.
                var guids = this.SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).Guid).Distinct().ToList();
                if(await ProjectDetail.Delete(guids,this.FirstSelectedInventoryItem.Number.ToString(),false)) {
                    // The lowest record index among the selected rows is taken before the reload,
                    // because the reload replaces the rows.
                    var minSelectedIndex = this.SelectedInventoryItems.Min(x => this.InventoryItemTableView.Records.IndexOfRecord(x));
                    await LoadInventoryItems();

                    // Reselects at the same position, or at the last row if the list got shorter.
                    // Example: 10 rows with rows 8 and 9 deleted leave 8 rows, 8 is not below 8,
                    // so index 7 is selected. An emptied list gives -1, which clears the first
                    // selection.
                    if (minSelectedIndex < this.InventoryItems.Count)
                        this.SelectedIndex = minSelectedIndex;
                    else
                        this.SelectedIndex = this.InventoryItems.Count - 1;
                }
            } catch(Exception e) {
                Log.Error(e);
                await this.ShowErrorDialog(e.Message);
            }
        }

        public bool CanDelete => this.SelectedInventoryItemsCount > 0;

        /// <summary>
        /// Same flow as Delete, but passes true to ProjectDetail.Delete and then restores the
        /// selection position the same way.
        /// </summary>
        public async void Archive() {
            if(!this.CanArchive)
                return;

            try {
                var guids = this.SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).Guid).Distinct().ToList();
                if(await this.ProjectDetail.Delete(guids, this.FirstSelectedInventoryItem.Number.ToString(), true)) {
                    var minSelectedIndex = this.SelectedInventoryItems.Min(x => this.InventoryItemTableView.Records.IndexOfRecord(x));
                    await LoadInventoryItems();

                    if(minSelectedIndex < this.InventoryItems.Count)
                        this.SelectedIndex = minSelectedIndex;
                    else
                        this.SelectedIndex = this.InventoryItems.Count - 1;
                }
            } catch(Exception e) {
                Log.Error(e);
                await this.ShowErrorDialog(e.Message);
            }
        }

        public bool CanArchive => SelectedInventoryItemsCount > 0;

        public async void Plus() {
            if(!this.CanPlus)
                return;

            // Items without a number cannot be moved up or down, so the command does nothing for
            // them.
            if(this.FirstSelectedInventoryItem.Number == null)
                return;

            try {
                await ProjectDetail.Plus(this.FirstSelectedInventoryItem.LevelGuid, this.FirstSelectedInventoryItem.Number.Value);
                await LoadInventoryItems();
            } catch(ISiManException e) {
                await this.ShowErrorDialog(e.Message);
            } catch(Exception e) {
                Log.Error(e);
                await this.ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Same rule as CanCopy: one displayed level and a selection whose rows all share one Guid,
        /// so the number change targets exactly one item.
        /// </summary>
        public bool CanPlus {
            get {
                if (this.LevelsToDisplay.Count != 1 || this.SelectedInventoryItemsCount == 0)
                    return false;

                var firstGuid = this.SelectedInventoryItems.Select(x => ((InventoryItemTableDto)x).Guid).First();
                return this.SelectedInventoryItems.All(x => ((InventoryItemTableDto)x).Guid == firstGuid);
            }
        }

        public async void Minus() {
            if(!CanMinus)
                return;

            if(this.FirstSelectedInventoryItem.Number == null)
                return;

            try {
                // The mirror of Plus: the item is identified by its level and its current number.
                await ProjectDetail.Minus(this.FirstSelectedInventoryItem.LevelGuid, this.FirstSelectedInventoryItem.Number.Value);
                await LoadInventoryItems();
            } catch(ISiManException e) {
                await this.ShowErrorDialog(e.Message);
            } catch(Exception e) {
                Log.Error(e);
                await this.ShowErrorDialog(e.Message);
            }
        }


        #endregion

    }



    #region XML setup serialization helpers

    #endregion
}
