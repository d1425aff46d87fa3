/*
 * Presents the inventory items of the levels chosen in the parent ProjectDetailViewModel in a
 * Syncfusion data grid and mirrors the grid selection back to that parent. The constructor
 * subscribes to the parent's filter and property changes and to its own property changes. A change
 * of shown levels, a filter change or the list becoming visible triggers LoadInventoryItems. That
 * method queries the repository on a worker task, rebuilds InventoryItems and restores the
 * parent's remembered selection or falls back to an index. Init must run after AttachView, because
 * it reads resources and the grid from the attached view. Each command checks its Can property,
 * delegates to ProjectDetail and reloads the list when the parent reports success.
 */
namespace iSiMAN5.ViewModels.InventoryItem
{
    using Caliburn.Micro;
    using iSiMAN5.App;
    using iSiMAN5.App.Controls;
    using iSiMAN5.App.Controls.Dialogs;
    using iSiMAN5.App.Exceptions;
    using iSiMAN5.App.Localization;
    using iSiMAN5.App.Model.Dto;
    using iSiMAN5.App.Model.Interfaces;
    using iSiMAN5.App.Model.Settings;
    using iSiMAN5.Data.Databases;
    using iSiMAN5.Data.Models;
    using iSiMAN5.Data.Models.Base;
    using iSiMAN5.Data.Models.Interfaces;
    using iSiMAN5.ViewModels.Base;
    using iSiMAN5.ViewModels.Interfaces;
    using iSiMAN5.ViewModels.InventoryItem.Detail;
    using iSiMAN5.ViewModels.Project.Detail;
    using iSiMAN5.Views.InventoryItem;
    using Syncfusion.Data;
    using Syncfusion.UI.Xaml.Grid;
    using CalroNia.Wpf.Collections;
    using CalroNia.Wpf.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;

    /// <summary>
    /// Implements IChild so the parent is reachable as Parent, and IViewAware so Caliburn.Micro can
    /// hand over the InventoryItemListView through AttachView.
    /// </summary>
    public class InventoryItemListViewModel : ViewModelBase, iSiMAN5.ViewModels.Interfaces.IChild<ProjectDetailViewModel>, IViewAware
    {
        /// <summary>
        /// Parent is assigned first because every subscription below goes through ProjectDetail,
        /// which only returns Parent.
        /// </summary>
        public InventoryItemListViewModel(ProjectDetailViewModel parent, IDatabase database)
            : base(database)
        {
            Parent = parent;
            // A filter change reloads the list through FilterSetup_FilterChanged. Dispose removes
            // this handler and the PropertyChanged handler below.
            ProjectDetail.FilterSetup.FilterChanged += FilterSetup_FilterChanged;
            ProjectDetail.PropertyChanged += ProjectDetail_PropertyChanged;
            // Every change of the selection pushes the count into SelectedInventoryItemsCount,
            // which refreshes all selection-based Can properties. It also writes the selected
            // Guids to the parent in selection order, so a later reload can restore them. The null
            // check covers changes after Dispose has cleared Parent, and the cast requires that
            // only InventoryItemDto objects are ever added.
            SelectedInventoryItems.CollectionChanged += async (o, e) => { await _selectionAggregator.Run(new System.Action(() => { SelectedInventoryItemsCount = SelectedInventoryItems.Count; if (ProjectDetail != null) { ProjectDetail.SelectedInventoryItems = SelectedInventoryItems.Select(x => ((InventoryItemDto)x).Guid).ToList(); } })); };
            // Own property changes drive three reactions: a new first selected item, a new grid
            // index and the list becoming visible.
            PropertyChanged += async (o, e) =>
            {
                if (e.PropertyName == nameof(FirstSelectedInventoryItem))
                {
                    // The level of the first selected item is highlighted in the levels control; a
                    // null Guid is passed when nothing is selected.
                    ProjectDetail.LevelsControl.HighlightLevel(FirstSelectedInventoryItem?.LevelGuid);

                    if (InventoryItems != null)
                    {
                        // IsSelected is cleared on every flagged item and then set only on the new
                        // first selection, so after this handler at most one DTO in the list
                        // carries it.
                        InventoryItems.Where(x => x.IsSelected).ForEach(x => x.IsSelected = false);
                    }

                    if (FirstSelectedInventoryItem != null)
                    {
                        FirstSelectedInventoryItem.IsSelected = true;
                    }
                }
                else if (e.PropertyName == nameof(SelectedIndex))
                {
                    // Index changes raised while LoadInventoryItems assigns a new InventoryItems
                    // collection are ignored, so they cannot overwrite FirstSelectedInventoryItem
                    // during the swap.
                    if (!_ignoreSelectionChange)
                    {
                        // Any negative index, such as the initial -1, means no row and clears the
                        // first selection.
                        if (SelectedIndex < 0)
                        {
                            FirstSelectedInventoryItem = null;
                        }
                        else
                        {
                            // The index is resolved through ListView, so it counts rows in the
                            // grid's sorted order, not positions in InventoryItems. For example,
                            // index 0 with Number sorted descending gives the item with the
                            // highest number.
                            FirstSelectedInventoryItem = GetItemAt(SelectedIndex);
                        }
                    }
                }
                else if (e.PropertyName == nameof(IsVisible) && IsVisible)
                {
                    // LoadInventoryItems returns early while IsVisible is false, so changes made
                    // while hidden are caught up by this reload.
                    await LoadInventoryItems();
                }
            };

            // Each settings entry is cloned, so visibility changes made here leave
            // Program.Settings untouched until IsiInspectSettings writes clones back.
            InventoryItemListColumns = Program.Settings.InventoryItemListColumns.Select(x => (IsiInspectColumnSettingsBase)x.Clone()).ToList();
            // An entry mapped to InspectionDate must be an InspectionDateColumnSettings, or this
            // cast throws InvalidCastException; a missing entry leaves the property null.
            InventoryItemInspectionColumn = (InspectionDateColumnSettings)InventoryItemListColumns.FirstOrDefault(x => x.MappingName == "InspectionDate");
        }

        #region Properties

        /// <summary>
        /// Reload work from LoadInventoryItems is passed to this aggregator's Run. Selection
        /// syncing in the constructor uses the separate instance below.
        /// </summary>
        private readonly CalroNia.Wpf.Tools.EventAggregator _loadAggregator = new CalroNia.Wpf.Tools.EventAggregator(0);
        private readonly CalroNia.Wpf.Tools.EventAggregator _selectionAggregator = new CalroNia.Wpf.Tools.EventAggregator(10);
        /// <summary>
        /// Set only while LoadInventoryItems assigns InventoryItems. While it is true the
        /// SelectedIndex handler does nothing.
        /// </summary>
        private bool _ignoreSelectionChange = false;
        private ICollectionViewAdv _listView;
        private ProjectDetailViewModel _parent;
        private int _selectedInventoryItemsCount;
        private ObservableCollection<InventoryItemDto> _inventoryItems = new ObservableCollection<InventoryItemDto>();
        private InventoryItemDto _firstSelectedInventoryItem;
        /// <summary>
        /// Typed as object, but every reader in this class casts entries back to InventoryItemDto,
        /// so only DTOs may be added.
        /// </summary>
        private RangeObservableCollection<object> _selectedInventoryItems = new RangeObservableCollection<object>();
        /// <summary>
        /// -1 stands for no row. The SelectedIndex handler maps any negative value to a null first
        /// selection.
        /// </summary>
        private int _selectedIndex = -1;
        /// <summary>
        /// Copied from ProjectDetail.LevelsToDisplay on each change. Its count decides which
        /// level-bound commands are enabled.
        /// </summary>
        private List<LevelDto> _levelsToDisplay = new List<LevelDto>();
        /// <summary>
        /// Starts true so that the first reload is not blocked by the visibility check in
        /// LoadInventoryItems.
        /// </summary>
        private bool _isVisible = true;
        private ObservableCollection<GridColumn> _columns = new ObservableCollection<GridColumn>();
        private List<IsiInspectColumnSettingsBase> _inventoryItemListColumns;
        private InspectionDateColumnSettings _inventoryItemInspectionColumn;
        /// <summary>
        /// One-shot flag. When set, the next LoadInventoryItems keeps the current selection instead
        /// of restoring or defaulting it, and that load's finally block clears the flag.
        /// </summary>
        private bool _skipAutoselection;
        /// <summary>
        /// Filled by AttachView. Init and Dispose reach the grid through it.
        /// </summary>
        protected InventoryItemListView _view;

        /// <summary>
        /// Property wrapper for the Data Grids View Source property.
        /// This property is required.
        /// CollectionViewSource allows the view of the Data Grid to 
        /// be sorted, filtered and grouped. ListView is the view used.
        /// It also ensures the view is generated with the data bound to 
        /// the Data Grid.
        /// </summary>
        /// <value>View Source property.</value>
        public ICollectionViewAdv ListView
        {
            get { return _listView; }
            set
            {
                if (Equals(_listView, value))
                {
                    return;
                }

                _listView = value;
                OnPropertyChanged(nameof(ListView));
            }
        }

        public ProjectDetailViewModel Parent
        {
            get
            {
                return _parent;
            }

            // Private, so the parent can only be set in the constructor or cleared in Dispose. The
            // ProjectDetail and CanInspectionDate notifications keep bindings on the alias and on
            // the parent-dependent guard in step.
            private set
            {
                if (Equals(_parent, value))
                {
                    return;
                }

                _parent = value;
                OnPropertyChanged(nameof(ProjectDetail));
                OnPropertyChanged(nameof(CanInspectionDate));
                OnPropertyChanged(nameof(Parent));
            }
        }

        /// <summary>
        /// Only returns Parent, so it becomes null after Dispose.
        /// </summary>
        public ProjectDetailViewModel ProjectDetail => Parent;

        public ObservableCollection<InventoryItemDto> InventoryItems
        {
            get
            {
                return _inventoryItems;
            }

            // Replacing the collection also raises InventoryItemsCount, which is derived from it.
            // Equals compares references, so only a new collection instance counts as a change.
            set
            {
                if (Equals(InventoryItems, value))
                {
                    return;
                }

                _inventoryItems = value;
                OnPropertyChanged(nameof(InventoryItemsCount));
                OnPropertyChanged(nameof(InventoryItems));
            }
        }

        public RangeObservableCollection<object> SelectedInventoryItems
        {
            get
            {
                return _selectedInventoryItems;
            }

            set
            {
                if (Equals(SelectedInventoryItems, value))
                {
                    return;
                }

                _selectedInventoryItems = value;
                OnPropertyChanged(nameof(SelectedInventoryItems));
            }
        }

        public InventoryItemDto FirstSelectedInventoryItem
        {
            get { return _firstSelectedInventoryItem; }
            // There is no equality check, so assigning the same item still raises PropertyChanged.
            // That reruns highlighting and the IsSelected reset in the constructor handler.
            private set
            {
                _firstSelectedInventoryItem = value;
                OnPropertyChanged(nameof(FirstSelectedInventoryItem));
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            // The constructor handler resolves every change to FirstSelectedInventoryItem, except
            // while a reload is swapping the list.
            set
            {
                if (_selectedIndex == value)
                {
                    return;
                }

                _selectedIndex = value;
                OnPropertyChanged(nameof(SelectedIndex));
            }
        }

        /// <summary>
        /// Gives 0 when InventoryItems is null.
        /// </summary>
        public int InventoryItemsCount => InventoryItems?.Count ?? 0;

        private List<LevelDto> LevelsToDisplay
        {
            get { return _levelsToDisplay; }
            // Equals compares list references, so the same list instance with changed content
            // raises nothing. A new list re-evaluates every guard that depends on the number of
            // shown levels.
            set
            {
                if (Equals(LevelsToDisplay, value))
                {
                    return;
                }

                _levelsToDisplay = value;
                OnPropertyChanged(nameof(CanNew));
                OnPropertyChanged(nameof(CanCopy));
                OnPropertyChanged(nameof(CanPlus));
                OnPropertyChanged(nameof(CanMinus));
                OnPropertyChanged(nameof(CanPlusMinus));
                OnPropertyChanged(nameof(CanResetOrder));
                OnPropertyChanged(nameof(LevelsToDisplay));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value) { return; }

                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public int SelectedInventoryItemsCount
        {
            get { return _selectedInventoryItemsCount; }
            // The setter is public, but the constructor's collection handler keeps this value
            // equal to SelectedInventoryItems.Count. The enable state of all selection-based
            // commands depends on it.
            set
            {
                if (_selectedInventoryItemsCount == value)
                {
                    return;
                }

                _selectedInventoryItemsCount = value;

                OnPropertyChanged(nameof(CanCopy));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged(nameof(CanArchive));
                OnPropertyChanged(nameof(CanPlus));
                OnPropertyChanged(nameof(CanMinus));
                OnPropertyChanged(nameof(CanPlusMinus));
                OnPropertyChanged(nameof(CanInspectionDate));
                OnPropertyChanged(nameof(CanInspectionCycle));
                OnPropertyChanged(nameof(CanDiameterCorrect));
                OnPropertyChanged(nameof(CanTreeWork));
                OnPropertyChanged(nameof(CanHistory));
                OnPropertyChanged(nameof(CanMove));
                OnPropertyChanged(nameof(SelectedInventoryItemsCount));
            }
        }

        public ObservableCollection<GridColumn> Columns
        {
            get => _columns;
            // Init and IsiInspectSettings replace the whole collection rather than editing it in
            // place.
            private set { if (object.Equals(Columns, value)) { return; } _columns = value; OnPropertyChanged(nameof(Columns)); }
        }

        /// <summary>
        /// This is a working copy of the stored column settings. Its order decides the column order
        /// through OrderColumns, and its IsHidden flags decide which optional data
        /// LoadInventoryItems fetches.
        /// </summary>
        public List<IsiInspectColumnSettingsBase> InventoryItemListColumns
        {
            get => _inventoryItemListColumns;
            set { if (object.Equals(InventoryItemListColumns, value)) { return; } _inventoryItemListColumns = value; OnPropertyChanged(nameof(InventoryItemListColumns)); }
        }

        /// <summary>
        /// At construction it points into InventoryItemListColumns. After the settings dialog it
        /// holds whatever instance the dialog returns.
        /// </summary>
        public InspectionDateColumnSettings InventoryItemInspectionColumn
        {
            get => _inventoryItemInspectionColumn;
            set { if (object.Equals(_inventoryItemInspectionColumn, value)) { return; } _inventoryItemInspectionColumn = value; OnPropertyChanged(nameof(InventoryItemInspectionColumn)); }
        }

        public bool SkipAutoselection
        {
            get { return _skipAutoselection; }
            set { if (_skipAutoselection == value) { return; } _skipAutoselection = value; OnPropertyChanged(nameof(SkipAutoselection)); }
        }

        #endregion Properties

        /// <summary>
        /// Builds the fixed column set, then reorders and hides columns according to the settings.
        /// It needs _view from AttachView, because the inspection date column takes its resources
        /// from the view and the grid's sorting is set up directly on it.
        /// </summary>
        public void Init()
        {
            // OrderColumns moves only columns named in the settings to the end. These two columns
            // therefore keep the front positions unless the settings list them.
            var columns = new List<GridColumn>()
            {
                { new GridCheckBoxSelectorColumn() { MappingName = "SelectorColumn", Width = 32.0 } },
                { new GridTemplateColumn() { MappingName = "OverallRating", HeaderText = string.Empty, AllowResizing = false, Width = 24.0, CellTemplate = (DataTemplate)Application.Current.FindResource("TotalResultAlertCellTemplate"), UseBindingValue = true, DisplayBinding = new System.Windows.Data.Binding(nameof(InventoryItemDto.TotalResultAlert)), SortMode = DataReflectionMode.Value, ShowHeaderToolTip = true, HeaderToolTipTemplate = (DataTemplate)Application.Current.FindResource("TotalResultHeaderToolTip") } }
            };

            // Number and Tag fill the last column space when sized automatically. Species takes
            // the remaining star width with a minimum of 150 units.
            var numberColumn = new GridTextColumn() { MappingName = nameof(InventoryItemDto.Number), AllowDragging = false, ValueBinding = new System.Windows.Data.Binding(nameof(InventoryItemDto.Number)), UseBindingValue = true, ColumnSizer = GridLengthUnitType.AutoLastColumnFill };
            // The header text comes from LocalizationHelper using the given key rather than a
            // fixed string.
            LocalizationHelper.Localize(numberColumn, "Nr", nameof(GridTextColumn.HeaderText));
            columns.Add(numberColumn);

            var tagColumn = new GridTextColumn() { MappingName = nameof(InventoryItemDto.Tag), ValueBinding = new System.Windows.Data.Binding(nameof(InventoryItemDto.Tag)), UseBindingValue = true, ColumnSizer = GridLengthUnitType.AutoLastColumnFill };
            LocalizationHelper.Localize(tagColumn, "Tag", nameof(GridTextColumn.HeaderText));
            columns.Add(tagColumn);

            var speciesColumn = new GridTextColumn() { MappingName = nameof(InventoryItemDto.Species), ValueBinding = new System.Windows.Data.Binding(nameof(InventoryItemDto.Species)), UseBindingValue = true, ColumnSizer = GridLengthUnitType.Star, MinimumWidth = 150.0 };
            LocalizationHelper.Localize(speciesColumn, "Species", nameof(GridTextColumn.HeaderText));
            columns.Add(speciesColumn);

            // All five optional columns start hidden, and OrderColumns shows those whose settings
            // entry has IsHidden false. The same flags decide whether LoadInventoryItems queries
            // their data.
            columns.Add(new GridTemplateColumn() { MappingName = "Cabling", HeaderText = string.Empty, Width = 24.0, CellStyle = (Style)Application.Current.FindResource("CablingCellStyle"), AllowResizing = false, IsHidden = true, UseBindingValue = true, ShowHeaderToolTip = true, HeaderToolTipTemplate = (DataTemplate)Application.Current.FindResource("CablingHeaderToolTip") });
            columns.Add(new GridTemplateColumn() { MappingName = "MapLocation", HeaderText = string.Empty, AllowResizing = false, Width = 24.0, IsHidden = true, CellTemplate = (DataTemplate)Application.Current.FindResource("MapLocationCellTemplate"), UseBindingValue = true, DisplayBinding = new System.Windows.Data.Binding(nameof(InventoryItemDto.HasLocation)), SortMode = DataReflectionMode.Value, ShowHeaderToolTip = true, HeaderToolTipTemplate = (DataTemplate)Application.Current.FindResource("MapLocationHeaderToolTip") });
            // The tree work cell shows HighestOpenedWorkPriority, not the TreeWork member named by
            // MappingName.
            columns.Add(new GridTextColumn() { MappingName = "TreeWork", HeaderText = string.Empty, Width = 24.0, CellStyle = (Style)Application.Current.FindResource("TreeWorkCellStyle"), AllowResizing = false, IsHidden = true, TextAlignment = System.Windows.TextAlignment.Center, ValueBinding = new System.Windows.Data.Binding(nameof(InventoryItemDto.HighestOpenedWorkPriority)), UseBindingValue = true, ShowHeaderToolTip = true, HeaderToolTipTemplate = (DataTemplate)Application.Current.FindResource("TreeWorkHeaderToolTip") });
            // Unlike the other columns, the inspection date style and tooltip are looked up in the
            // view's resources, not in the application's.
            columns.Add(new GridTemplateColumn() { MappingName = nameof(InventoryItemDto.InspectionDate), HeaderText = string.Empty, Width = 24.0, CellStyle = (Style)_view.FindResource("InspectionDateCellStyle"), AllowResizing = false, IsHidden = true, ShowHeaderToolTip = true, HeaderToolTipTemplate = (DataTemplate)_view.FindResource("InspectionDateHeaderToolTip") });
            columns.Add(new GridTemplateColumn() { MappingName = "Photo", HeaderText = string.Empty, Width = 24.0, CellTemplate = (DataTemplate)Application.Current.FindResource("PhotoCellTemplate"), IsHidden = true, UseBindingValue = true, DisplayBinding = new System.Windows.Data.Binding(nameof(InventoryItemDto.HasImage)), SortMode = DataReflectionMode.Value, ShowHeaderToolTip = true, HeaderToolTipTemplate = (DataTemplate)Application.Current.FindResource("PhotoHeaderToolTip") });

            // Order and visibility are applied before Columns is assigned, so Columns is published
            // once, already in its final layout.
            OrderColumns(columns);
            Columns = columns.ToObservableCollection();
            // The default sort is Number ascending. Indexes used by SelectedIndex, GetItemAt and
            // Delete refer to this sorted order.
            _view.TreesGrid.SortColumnDescriptions.Add(new SortColumnDescription() { ColumnName = nameof(InventoryItemDto.Number), SortDirection = System.ComponentModel.ListSortDirection.Ascending });
            // The Cabling column is sorted with CablingSortComparer instead of the default
            // comparison of its values.
            _view.TreesGrid.SortComparers.Add(new Syncfusion.Data.SortComparer() { Comparer = new CablingSortComparer(), PropertyName = "Cabling" });
        }

        /// <summary>
        /// Update the Inventory item with the given Guid.
        /// Deleted Inventory items are removed.
        /// </summary>
        /// <param name="inventoryItemDto"></param>
        public void UpdateItem(InventoryItemDto inventoryItemDto)
        {
            // An item that is not in the list, for example on a level that is not shown or
            // filtered out, is ignored.
            var listItem = InventoryItems.FirstOrDefault(x => x.Guid == inventoryItemDto.Guid);

            if (listItem != null)
            {
                // Only a record in the Active state stays in the list and takes the new model
                // data. Any other record state removes the row.
                if (inventoryItemDto.RecordState == RecordStates.Active)
                {
                    listItem.UpdateModel(inventoryItemDto.ModelObject, ProjectDetail.Project);
                }
                else
                {
                    InventoryItems.Remove(listItem);
                }

                listItem.WorkDtos = inventoryItemDto.WorkDtos;
            }
        }

        /// <summary>
        /// Update the Inventory item photo data with the given Guid.
        /// </summary>
        /// <param name="inventoryItemDto"></param>
        public void UpdatePhotoData(InventoryItemDto inventoryItemDto, bool newValue, bool adding = false)
        {
            var listItem = InventoryItems.FirstOrDefault(x => x.Guid == inventoryItemDto.Guid);

            if (listItem == null)
            {
                return;
            }

            // With adding set, HasImage can only turn on: a current true stays true even when
            // newValue is false. Without it, newValue replaces the flag.
            if (adding)
            {
                listItem.HasImage = listItem.HasImage || newValue;
            }
            else
            {
                listItem.HasImage = newValue;
            }
        }

        public void ScaleIconClicked()
        {
            Program.Settings.InventoryItemListScaleFactor = 1;
        }

        /// <summary>
        /// With add, the item's membership in the selection is toggled; without add, it becomes the
        /// only selected item. For example, with {A, B} selected, SelectInventoryItem(A) leaves
        /// {A}, SelectInventoryItem(A, true) leaves {B}, and SelectInventoryItem(C, true) gives {A,
        /// B, C}. A Guid that is not in the list changes nothing.
        /// </summary>
        public void SelectInventoryItem(Guid inventoryItemGuid, bool add = false)
        {
            var inventoryItemDto = InventoryItems.FirstOrDefault(x => x.Guid == inventoryItemGuid);
            if (inventoryItemDto != null)
            {
                if (SelectedInventoryItems.Contains(inventoryItemDto))
                {
                    if (add)
                    {
                        SelectedInventoryItems.Remove(inventoryItemDto);
                    }
                    else if (SelectedInventoryItems.Count > 1)
                    {
                        SelectedInventoryItems.Clear();
                        SelectedInventoryItems.Add(inventoryItemDto);
                    }
                }
                else
                {
                    if (!add && SelectedInventoryItems.Count > 0)
                    {
                        SelectedInventoryItems.Clear();
                    }

                    SelectedInventoryItems.Add(inventoryItemDto);
                }

                // The grid's view is refreshed after every handled call, so ListView must be set
                // by the time this runs.
                ListView.Refresh();
            }
        }

        public void SelectInventoryItems(List<Guid> inventoryItemGuids)
        {
            // The result keeps the order of InventoryItems, not the order of the given Guids.
            var items = InventoryItems.Where(x => inventoryItemGuids.Contains(x.Guid)).ToList();
            // If none of the Guids is in the list, the current selection is kept rather than
            // cleared.
            if (items.Count > 0)
            {
                SelectedInventoryItems.Clear();
                SelectedInventoryItems.AddRange(items);
            }
        }

        /// <summary>
        /// Handlers are removed from the parent before Parent is cleared. ProjectDetail reads
        /// Parent, so clearing it first would make the unsubscribe throw.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                _view?.TreesGrid?.Dispose();
                ProjectDetail.FilterSetup.FilterChanged -= FilterSetup_FilterChanged;
                ProjectDetail.PropertyChanged -= ProjectDetail_PropertyChanged;
                Parent = null;
            }
        }

        /// <summary>
        /// Reloads all Inventory items for the selected project
        /// </summary>
        private async Task LoadInventoryItems(int defaultSelectionIndex = 0)
        {
            if (ProjectDetail.InventoryItemLoadingSuspended || !IsVisible)
            {
                return;
            }

            await _loadAggregator.Run(async () =>
            {
                try
                {
                    Loading = true;

                    ObservableCollection<InventoryItemDto> inventoryItemDtos = new ObservableCollection<InventoryItemDto>();
                    // Taken before the reload. It holds the parent's copy of the selection in
                    // selection order, which the collection handler keeps current.
                    List<Guid> selectedGuids = ProjectDetail.SelectedInventoryItems;

                    // With no level shown the query is skipped and the list becomes empty.
                    if (LevelsToDisplay.Count > 0)
                    {
                        // Querying and building the DTOs run on a thread-pool task, so the caller
                        // is not blocked while the database works.
                        await Task.Run(async () =>
                        {
                            List<Guid> levelGuids = LevelsToDisplay.Select(y => y.Guid).ToList();
                            // Items are limited to the shown levels and then passed through the
                            // parent's filter.
                            IQueryable<InventoryItem> inventoryItemsQuery = Repository.GetQueryable<InventoryItem>().Where(x => levelGuids.Contains(x.LevelGuid));
                            inventoryItemsQuery = ProjectDetail.FilterSetup.ApplyFilter(inventoryItemsQuery);

                            // An optional column's data is fetched only when its settings entry
                            // exists and has IsHidden false. A missing entry yields false, because
                            // a null result does not equal false.
                            bool getCabling = InventoryItemListColumns.FirstOrDefault(x => x.MappingName == "Cabling")?.IsHidden == false;
                            bool getMapLocation = InventoryItemListColumns.FirstOrDefault(x => x.MappingName == "MapLocation")?.IsHidden == false;
                            bool getTreeWork = InventoryItemListColumns.FirstOrDefault(x => x.MappingName == "TreeWork")?.IsHidden == false;
                            bool getInspectionDate = InventoryItemListColumns.FirstOrDefault(x => x.MappingName == nameof(InventoryItemDto.InspectionDate))?.IsHidden == false;
                            bool getPhoto = InventoryItemListColumns.FirstOrDefault(x => x.MappingName == "Photo")?.IsHidden == false;

                            // The first eight columns are always returned. Each optional group
                            // follows its visibility flag; for example, both GPS coordinates and
                            // the group geometry are requested only when the map location column
                            // is visible.
                            List<TableColumn> tableColumns = new List<TableColumn>()
                            {
                                { new TableColumn(nameof(InventoryItem.Guid), TableColumn.Tables.InventoryItem) { IsAlwaysInResult = true } },
                                { new TableColumn(nameof(InventoryItem.RecordState), TableColumn.Tables.InventoryItem) { IsAlwaysInResult = true } },
                                { new TableColumn(nameof(InventoryItem.LevelGuid), TableColumn.Tables.InventoryItem) { IsAlwaysInResult = true } },
                                { new TableColumn(nameof(InventoryItem.Number), TableColumn.Tables.InventoryItem) { IsAlwaysInResult = true } },
                                { new TableColumn(nameof(InventoryItem.Tag), TableColumn.Tables.InventoryItem) { IsAlwaysInResult = true } },
                                { new TableColumn(nameof(InventoryItem.Type), TableColumn.Tables.InventoryItem) { IsAlwaysInResult = true } },
                                { new TableColumn(nameof(Tree.PlantSpeciesGuid), TableColumn.Tables.InventoryItem) { IsAlwaysInResult = true } },
                                { new TableColumn(nameof(InventoryItem.TotalResult), TableColumn.Tables.InventoryItem) { IsAlwaysInResult = true } },
                                { new TableColumn(nameof(Tree.Cabling), TableColumn.Tables.InventoryItem) { IsAlwaysInResult = getCabling } },
                                { new TableColumn(nameof(IInventoryItemSingle.GpsLatitude), TableColumn.Tables.InventoryItem) { IsAlwaysInResult = getMapLocation } },
                                { new TableColumn(nameof(IInventoryItemSingle.GpsLongitude), TableColumn.Tables.InventoryItem) { IsAlwaysInResult = getMapLocation } },
                                { new TableColumn(nameof(IInventoryItemGroup.GroupGeometry), TableColumn.Tables.InventoryItem) { IsAlwaysInResult = getMapLocation } },
                                { new TableColumn(nameof(Work.DoneDate), TableColumn.Tables.TreeWork) { IsAlwaysInResult = getTreeWork } },
                                { new TableColumn(nameof(Work.Guid), TableColumn.Tables.TreeWork) { IsAlwaysInResult = getTreeWork } },
                                { new TableColumn(nameof(Work.InventoryItemGuid), TableColumn.Tables.TreeWork) { IsAlwaysInResult = getTreeWork } },
                                { new TableColumn(nameof(Work.PriorityGuid), TableColumn.Tables.TreeWork) { IsAlwaysInResult = getTreeWork } },
                                { new TableColumn(nameof(InventoryItem.InspectionDate), TableColumn.Tables.InventoryItem) { IsAlwaysInResult = getInspectionDate } },
                                { new TableColumn(nameof(Attachment.DataType), TableColumn.Tables.Attachment) { IsAlwaysInResult = getPhoto } },
                                { new TableColumn(nameof(InventoryItemAttachment.InventoryItemGuid), TableColumn.Tables.Attachment) { IsAlwaysInResult = getPhoto } },
                            };

                            // The filtered Guid query, the parent's query filter and the column
                            // options go into one call that returns a DataSet. The DataSet is
                            // disposed once the DTOs have been built from its tables.
                            using (DataSet dataSet = await Database.Queries.GetInventoryItemTableData(inventoryItemsQuery.Select(x => x.Guid), null, ProjectDetail.FilterSetup.GetQueryFilter(), tableColumns.Select(x => x.GetQueryOptions()).ToList(), true))
                            {
                                // The tree work and attachment tables are passed only when they
                                // were fetched, otherwise null. FromDataTable therefore never
                                // receives a table for a hidden column.
                                inventoryItemDtos = InventoryItemDto.FromDataTable(dataSet.Tables[TableColumn.GetTableName(TableColumn.Tables.InventoryItem)], ProjectDetail.Project, getTreeWork ? dataSet.Tables[TableColumn.GetTableName(TableColumn.Tables.TreeWork)] : null, getPhoto ? dataSet.Tables[TableColumn.GetTableName(TableColumn.Tables.Attachment)] : null).ToObservableCollection();
                            }
                        });
                    }

                    try
                    {
                        // The flag is reset in finally, so an exception during the assignment
                        // cannot leave selection handling switched off.
                        _ignoreSelectionChange = true;
                        InventoryItems = inventoryItemDtos;
                    }
                    finally
                    {
                        _ignoreSelectionChange = false;
                    }

                    if (!SkipAutoselection)
                    {
                        // Previously selected items that are still in the list are added back in
                        // their earlier order, taken from each Guid's position in selectedGuids.
                        if (selectedGuids.Count > 0)
                        {
                            SelectedInventoryItems.AddRange(InventoryItems.Where(x => selectedGuids.Contains(x.Guid)).OrderBy(x => selectedGuids.IndexOf(x.Guid)));
                        }

                        // The index fallback applies only when nothing was restored and the list
                        // is not empty. It uses the requested index, or the last row when that
                        // index is past the end. For example, after deleting rows 8 and 9 of ten,
                        // the reload has eight items, and defaultSelectionIndex 8 falls back to
                        // index 7.
                        if (SelectedInventoryItems.Count == 0 && InventoryItems.Count > 0)
                        {
                            if (defaultSelectionIndex < InventoryItems.Count)
                            {
                                SelectedIndex = defaultSelectionIndex;
                            }
                            else
                            {
                                SelectedIndex = InventoryItems.Count - 1;
                            }
                        }
                    }
                    else
                    {
                        // When autoselection is skipped, the current first selection is announced
                        // again. This reruns the highlighting and IsSelected handling in the
                        // constructor.
                        OnPropertyChanged(nameof(FirstSelectedInventoryItem));
                    }

                    // For an empty list SelectedIndex is raised again. The handler then sets
                    // FirstSelectedInventoryItem to null, because any index is either negative or
                    // not below a count of 0.
                    if (InventoryItems.Count == 0)
                    {
                        OnPropertyChanged(nameof(SelectedIndex));
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown. A failed query keeps the previous list
                    // and shows no dialog.
                    Log.Error(ex);
                }
                finally
                {
                    Loading = false;
                    // SkipAutoselection lasts for a single load, whether that load succeeded or
                    // failed.
                    SkipAutoselection = false;
                }
            });
        }

        /// <summary>
        /// return Dictionary of all selected DataSets and their Guids
        /// </summary>
        /// <returns>Dictionary</returns>
        internal Dictionary<string, List<Guid>> GetSelectedData()
        {
            // When the list is hidden and the detail area shows a TableViewModel, that table's
            // selection is returned instead.
            if (!IsVisible && Parent.InventoryItemDetailControl.ActiveView is TableViewModel view)
            {
                return view.GetSelectedData();
            }
            else
            {
                // Otherwise the result has at most one entry, keyed by the InventoryItem type
                // name. With no selection it is an empty dictionary, not null.
                Dictionary<string, List<Guid>> ret = new Dictionary<string, List<Guid>>();
                if (SelectedInventoryItems.Count > 0)
                {
                    ret.Add(nameof(InventoryItem), SelectedInventoryItems.Select(x => ((InventoryItemDto)x).Guid).ToList());
                }

                return ret;
            }
        }

        /// <summary>
        /// return Dictionary of all filtered DataSets and their Guids
        /// </summary>
        /// <returns>Dictionary</returns>
        internal Dictionary<string, List<Guid>> GetFilteredData()
        {
            if (!IsVisible && Parent.InventoryItemDetailControl.ActiveView is TableViewModel view)
            {
                return view.GetFilteredData();
            }

            // Only the table view supplies filtered data. In every other case the result is null,
            // so callers must check for it.
            return null;
        }

        /// <summary>
        /// Returns the Inventory item at the selected Index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        internal InventoryItemDto GetItemAt(int index)
        {
            // Gives null when ListView is not set yet, when index is not below
            // InventoryItemsCount, or when the record there is not an InventoryItemDto.
            return (ListView != null && index < InventoryItemsCount) ? ListView.GetRecordAt(index)?.Data as InventoryItemDto : null;
        }

        #region Commands

        /// <summary>
        /// Exceptions are caught here, because an async void method has no caller to pass them to.
        /// The new item is created in the single shown level.
        /// </summary>
        public async void New()
        {
            if (CanNew)
            {
                try
                {
                    if (await ProjectDetail.New(LevelsToDisplay.First()))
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

        /// <summary>
        /// Requires exactly one shown level, the one passed to ProjectDetail.New.
        /// </summary>
        public bool CanNew => LevelsToDisplay.Count == 1;

        /// <summary>
        /// Unlike the other commands it returns a Task, so callers can await it. The first selected
        /// item is copied into the single shown level.
        /// </summary>
        public async Task Copy()
        {
            if (CanCopy)
            {
                try
                {
                    if (await ProjectDetail.Copy(FirstSelectedInventoryItem.Guid, LevelsToDisplay.First()))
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

        public bool CanCopy => LevelsToDisplay.Count == 1 && SelectedInventoryItemsCount == 1;

        /// <summary>
        /// The passed number is that of the first selected item, even when several are selected.
        /// The false flag means plain deletion; Archive uses the same parent call with true.
        /// </summary>
        public async void Delete()
        {
            if (CanDelete)
            {
                try
                {
                    var inventoryItemGuids = SelectedInventoryItems.Select(x => ((InventoryItemDto)x).Guid).ToList();
                    if (await ProjectDetail.Delete(inventoryItemGuids, FirstSelectedInventoryItem.Number.ToString(), false))
                    {
                        // IndexOfRecord gives the topmost selected row in sorted grid order, which
                        // matches what SelectedIndex means after the reload. The reload then
                        // selects that position again, or the last row if it no longer exists.
                        var index = SelectedInventoryItems.Min(x => ListView.Records.IndexOfRecord(x));
                        await LoadInventoryItems(index);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanDelete => SelectedInventoryItemsCount > 0;

        /// <summary>
        /// Follows the same flow as Delete, but passes true as the archive flag to
        /// ProjectDetail.Delete.
        /// </summary>
        public async void Archive()
        {
            if (CanArchive)
            {
                try
                {
                    var inventoryItemGuids = SelectedInventoryItems.Select(x => ((InventoryItemDto)x).Guid).ToList();
                    if (await ProjectDetail.Delete(inventoryItemGuids, FirstSelectedInventoryItem.Number.ToString(), true))
                    {
                        var index = SelectedInventoryItems.Min(x => ListView.Records.IndexOfRecord(x));
                        await LoadInventoryItems(index);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanArchive => SelectedInventoryItemsCount > 0;

        /// <summary>
        /// Acts on the first selected item's level and number. Plus returns no result here, so the
        /// list is reloaded after every successful call.
        /// </summary>
        public async void Plus()
        {
            if (CanPlus)
            {
                try
                {
                    await ProjectDetail.Plus(FirstSelectedInventoryItem.LevelGuid, FirstSelectedInventoryItem.Number);
                    await LoadInventoryItems();
                }
                catch (ISiManException mex)
                {
                    await ShowErrorDialog(mex.Message);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanPlus => LevelsToDisplay.Count == 1 && SelectedInventoryItemsCount == 1;

        /// <summary>
        /// Follows the same flow as Plus, but calls ProjectDetail.Minus.
        /// </summary>
        public async void Minus()
        {
            if (CanMinus)
            {
                try
                {
                    await ProjectDetail.Minus(FirstSelectedInventoryItem.LevelGuid, FirstSelectedInventoryItem.Number);
                    await LoadInventoryItems();
                }
                catch (ISiManException mex)
                {
                    await ShowErrorDialog(mex.Message);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanMinus => LevelsToDisplay.Count == 1 && SelectedInventoryItemsCount == 1;

        /// <summary>
        /// Unlike Plus and Minus, this command reloads only when the parent returns true.
        /// </summary>
        public async void PlusMinus()
        {
            if (CanPlusMinus)
            {
                try
                {
                    if (await ProjectDetail.PlusMinus(FirstSelectedInventoryItem.LevelGuid, FirstSelectedInventoryItem.Number))
                    {
                        await LoadInventoryItems();
                    }
                }
                catch (ISiManException mex)
                {
                    await ShowErrorDialog(mex.Message);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanPlusMinus => LevelsToDisplay.Count == 1 && SelectedInventoryItemsCount == 1;

        /// <summary>
        /// Acts on the single shown level, identified by its Guid.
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

        public bool CanResetOrder => LevelsToDisplay.Count == 1;

        /// <summary>
        /// Acts on all selected items and reloads only when the parent returns true.
        /// </summary>
        public async void InspectionDate()
        {
            if (CanInspectionDate)
            {
                try
                {
                    var inventoryItemGuids = SelectedInventoryItems.Select(x => ((InventoryItemDto)x).Guid).ToList();
                    if (await ProjectDetail.InspectionDate(inventoryItemGuids))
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

        /// <summary>
        /// Disabled while the parent's AutoInspectionDate is on or after Parent has been cleared.
        /// ProjectDetail_PropertyChanged raises this guard again when AutoInspectionDate changes.
        /// </summary>
        public bool CanInspectionDate => SelectedInventoryItemsCount > 0 && Parent != null && !Parent.AutoInspectionDate;

        /// <summary>
        /// Follows the same flow as InspectionDate for all selected items, without depending on
        /// AutoInspectionDate.
        /// </summary>
        public async void InspectionCycle()
        {
            if (CanInspectionCycle)
            {
                try
                {
                    var inventoryItemGuids = SelectedInventoryItems.Select(x => ((InventoryItemDto)x).Guid).ToList();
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

        public bool CanInspectionCycle => SelectedInventoryItemsCount > 0;

        /// <summary>
        /// Follows the same flow as InspectionCycle, with ProjectDetail.DiameterCorrect.
        /// </summary>
        public async void DiameterCorrect()
        {
            if (CanDiameterCorrect)
            {
                try
                {
                    var inventoryItemGuids = SelectedInventoryItems.Select(x => ((InventoryItemDto)x).Guid).ToList();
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

        public bool CanDiameterCorrect => SelectedInventoryItemsCount > 0;

        /// <summary>
        /// Follows the same flow as InspectionCycle, with ProjectDetail.TreeWork.
        /// </summary>
        public async void TreeWork()
        {
            if (CanTreeWork)
            {
                try
                {
                    var inventoryItemGuids = SelectedInventoryItems.Select(x => ((InventoryItemDto)x).Guid).ToList();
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

        public bool CanTreeWork => SelectedInventoryItemsCount > 0;

        /// <summary>
        /// Needs exactly one selected item, and the list is not reloaded afterwards.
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

        public bool CanHistory => SelectedInventoryItemsCount == 1;

        /// <summary>
        /// Does not reload here; reloading on a filter change is left to FilterSetup_FilterChanged.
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
        /// A public reload that is subject to the same suspension and visibility checks as every
        /// other reload.
        /// </summary>
        public async Task Refresh()
        {
            await LoadInventoryItems();
        }

        /// <summary>
        /// Hands all selected Guids to the levels control; the list is not reloaded here.
        /// </summary>
        public async void Move()
        {
            if (CanMove)
            {
                try
                {
                    var inventoryItemGuids = SelectedInventoryItems.Select(x => ((InventoryItemDto)x).Guid).ToList();
                    await Parent.LevelsControl.MoveInventoryItems(inventoryItemGuids, null);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanMove => SelectedInventoryItemsCount > 0;

        /// <summary>
        /// Shows the column dialog with one check box per grid column, in the current order,
        /// checked when the column is visible. On Yes it stores the auto inspection date option in
        /// the parent, rewrites visibility in InventoryItemListColumns, reorders the grid and
        /// reloads, so newly visible columns receive their data.
        /// </summary>
        public async void IsiInspectSettings()
        {
            try
            {
                // The index is remembered before the dialog and assigned back after the columns
                // are replaced.
                int index = SelectedIndex;

                List<GridColumn> columns = Columns.ToList();
                // Each item's value stays the mapping name; only the display text is localized
                // below.
                var items = columns.Select(x => new ListBoxTextItem<string>(x.MappingName, x.MappingName, false) { IsChecked = !x.IsHidden }).ToObservableCollection();

                foreach (var item in items)
                {
                    item.Text = LocalizationHelper.GetLocalized(item.Text, true);
                }

                IsiInspectSettingsViewModel vm = new IsiInspectSettingsViewModel(items, InventoryItemListColumns) { AutoInspectionDate = Parent.AutoInspectionDate, InventoryItemInspectionColumn = InventoryItemInspectionColumn };
                var result = await ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    Parent.AutoInspectionDate = vm.AutoInspectionDate;
                    InventoryItemInspectionColumn = vm.InventoryItemInspectionColumn;

                    var settings = InventoryItemListColumns;
                    foreach (var item in items)
                    {
                        // Each matched entry is moved to the end, so the settings list ends up in
                        // the dialog's order, which OrderColumns then applies to the grid.
                        var orig = settings.FirstOrDefault(x => x.MappingName == item.Value);
                        if (orig != null)
                        {
                            settings.Remove(orig);
                            orig.IsHidden = !item.IsChecked;
                            settings.Add(orig);
                        }
                        else
                        {
                            // A column without a settings entry, such as the selector column, gets
                            // one from InsertMissingColumnSettings.
                            InsertMissingColumnSettings(item.Value, item.IsChecked, settings);
                        }
                    }

                    // A new list instance is assigned, so the setter's reference check raises a
                    // change.
                    InventoryItemListColumns = settings.ToList();
                    OrderColumns(columns);
                    Columns = columns.ToObservableCollection();

                    SelectedIndex = index;
                    await LoadInventoryItems();
                    // Write to the settings after loading
                    Program.Settings.InventoryItemListColumns = InventoryItemListColumns.Select(x => (IsiInspectColumnSettingsBase)x.Clone()).ToList();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Walks the settings in order and moves each matching column to the end with the stored
        /// visibility, so listed columns follow any unlisted ones in settings order. For example,
        /// columns [Selector, Rating, Number, Tag] with settings [Tag, Number] become [Selector,
        /// Rating, Tag, Number]. Settings without a matching column are skipped, and an empty
        /// settings list leaves the columns as they are.
        /// </summary>
        private void OrderColumns(List<GridColumn> columns)
        {
            if (!InventoryItemListColumns.IsEmpty())
            {
                foreach (var item in InventoryItemListColumns)
                {
                    GridColumn col = columns.FirstOrDefault(x => x.MappingName == item.MappingName);
                    if (col != null)
                    {
                        columns.Remove(col);
                        col.IsHidden = item.IsHidden;
                        columns.Add(col);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a settings entry for a column that has none, hidden when its box is unchecked. The
        /// InspectionDate case creates an InspectionDateColumnSettings, so the cast in the
        /// constructor succeeds once these settings are stored. Names outside the listed cases are
        /// added as visible.
        /// </summary>
        public void InsertMissingColumnSettings(string name, bool IsChecked, List<IsiInspectColumnSettingsBase> settings)
        {
            switch (name)
            {
                case "Cabling":
                    settings.Add(new IsiInspectColumnSettingsBase() { MappingName = "Cabling", IsHidden = !IsChecked });
                    break;
                case "MapLocation":
                    settings.Add(new IsiInspectColumnSettingsBase() { MappingName = "MapLocation", IsHidden = !IsChecked });
                    break;
                case "TreeWork":
                    settings.Add(new IsiInspectColumnSettingsBase() { MappingName = "TreeWork", IsHidden = !IsChecked });
                    break;
                case nameof(InventoryItemDto.InspectionDate):
                    settings.Add(new InspectionDateColumnSettings() { MappingName = nameof(InventoryItemDto.InspectionDate), IsHidden = !IsChecked });
                    break;
                case "Photo":
                    settings.Add(new InspectionDateColumnSettings() { MappingName = "Photo", IsHidden = !IsChecked });
                    break;
                default:
                    settings.Add(new IsiInspectColumnSettingsBase() { MappingName = name, IsHidden = false });
                    break;
            }
        }

        #endregion Commands

        /// <summary>
        /// Updates the Location data of the inventory item Dto in the list
        /// </summary>
        /// <param name="model">small inventory item with location data</param>
        public void UpdateLocationData(InventoryItem model)
        {
            // Does nothing while the map location column is hidden, because location data is
            // loaded only when that column is visible.
            if (InventoryItemListColumns.FirstOrDefault(x => x.MappingName == "MapLocation")?.IsHidden == false)
            {
                InventoryItemDto inventoryItem = InventoryItems.FirstOrDefault(x => x.Guid == model.Guid);
                // A single item takes both GPS coordinates and a group item takes its geometry. An
                // item that is not in the list, or whose model and DTO kinds differ, is left
                // unchanged.
                if (model is IInventoryItemSingle singleModel && inventoryItem is IInventoryItemSingleDto singleDto)
                {
                    singleDto.GpsLatitude = singleModel.GpsLatitude;
                    singleDto.GpsLongitude = singleModel.GpsLongitude;
                }
                else if (model is IInventoryItemGroup groupModel && inventoryItem is IInventoryItemGroupDto groupDto)
                {
                    groupDto.GroupGeometry = groupModel.GroupGeometry;
                }
            }
        }

        private void ProjectDetail_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProjectDetail.LevelsToDisplay))
            {
                // The new level set is copied first, so the reload queries the new levels. The
                // reload is posted with Execute.OnUIThread, so it starts on the UI thread whatever
                // thread raised the event.
                LevelsToDisplay = ProjectDetail.LevelsToDisplay;
                Execute.OnUIThread(async () => await LoadInventoryItems());
            }
            else if (e.PropertyName == nameof(ProjectDetail.AutoInspectionDate))
            {
                OnPropertyChanged(nameof(CanInspectionDate));
            }
        }

        private async void FilterSetup_FilterChanged(object sender, EventArgs e)
        {
            // Every filter change reloads the list, subject to the suspension and visibility
            // checks in LoadInventoryItems.
            await LoadInventoryItems();
        }

        public void AttachView(object view, object context = null)
        {
            // Only an InventoryItemListView is kept. Any other view leaves _view null and raises
            // no ViewAttached, and Init then cannot run.
            _view = view as InventoryItemListView;
            if (_view != null)
            {
                ViewAttached?.Invoke(this, new ViewAttachedEventArgs() { Context = context, View = view });
            }
        }

        public object GetView(object context = null)
        {
            // Returns the attached view whatever context is passed.
            return _view;
        }

        /// <summary>
        /// Raised from AttachView once a matching view has been stored.
        /// </summary>
        public event EventHandler<ViewAttachedEventArgs> ViewAttached;
    }
}
