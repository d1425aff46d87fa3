/*
 * Shows a project's areas as a tree of LevelDto nodes under a synthetic root that carries the
 * project name, and keeps that tree in step with the database. LoadLevels rebuilds the tree from
 * the repository after every bulk action and carries over each node's checked, selected and
 * expanded state. Node property changes flow through LevelPropertyChanged into SelectedLevels and
 * CheckedLevels, and the Can* properties are derived from those two lists. Moves within the
 * project reparent nodes or change item level GUIDs. Moves to another project rewrite level
 * settings and custom fields, then build one batch of column updates that remaps lookup values,
 * custom field settings and work orders to the target project before it is applied.
 */
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Global.Dialogs;
using iSiMAN5.ViewModels.InventoryItem;
using iSiMAN5.ViewModels.InventoryItem.Detail;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.ViewModels.Project.Detail;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto.TableView;
using static iSiMAN5.App.Program;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Caliburn.Micro;
using Syncfusion.Windows.Tools.Controls;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;

namespace iSiMAN5.ViewModels.Level
{
    public class LevelListViewModel : ViewModelBase, Interfaces.IChild<ProjectDetailViewModel>
    {
        /// <summary>
        /// Debounces check changes. Each IsChecked change stops and restarts the timer, so a burst
        /// of changes, such as a parent check that ticks many children, rebuilds CheckedLevels only
        /// once, 200 ms after the last change. With AutoReset off it fires once per restart, and
        /// System.Timers.Timer raises Elapsed on a thread-pool thread rather than on the UI thread.
        /// </summary>
        private readonly Timer _levelDtoCheckTimer = new Timer(200) { AutoReset = false };
        /// <summary>
        /// Levels to reselect after a move. LevelDragEnd clears it and may refill it with the
        /// current selection; a same-project item move fills it with the target level, selects it
        /// and clears it again.
        /// </summary>
        private readonly List<LevelDto> _selectAfterDrop = new List<LevelDto>();
        /// <summary>
        /// The single level that currently has IsHighlighted set. HighlightLevel clears it before
        /// it flags another one, so at most one node is highlighted at a time.
        /// </summary>
        private LevelDto _highlightedLevel;
        /// <summary>
        /// Last project and level confirmed in a chooser dialog, by MoveInventoryItems or Move. The
        /// next chooser opens there instead of at the current project.
        /// </summary>
        private Guid? _lastMoveProjectGuid;
        private Guid? _lastMoveLevelGuid;

        private ProjectDetailViewModel _parent;

        private string _search;
        /// <summary>
        /// Cached search result. Null means SearchedLevels recomputes it on its next read; the
        /// handler registered in Init sets it back to null whenever Search or EqualsSearch changes.
        /// </summary>
        private List<LevelDto> _searchedLevels;
        private ObservableCollection<LevelDto> _levels = new ObservableCollection<LevelDto>();
        private ObservableCollection<LevelDto> _selectedLevels = new ObservableCollection<LevelDto>();
        private ObservableCollection<LevelDto> _checkedLevels = new ObservableCollection<LevelDto>();
        /// <summary>
        /// Drag-and-drop controller exposed to the tree control. The actual drop handling happens
        /// in LevelDragEnd and Drop.
        /// </summary>
        private TreeViewAdvDragDropController _dragDropHandler = new TreeViewAdvDragDropController();
        private bool _equalsSearch;
        /// <summary>
        /// The inspection filter starts from the stored settings. LevelsISiInspectSettings writes
        /// both the settings and these fields, and LoadLevels reads the fields when it computes
        /// checkmarks.
        /// </summary>
        private bool _levelsInspection = Settings.LevelsInspection;
        private DateTime? _levelsInspectionStartDate = Settings.LevelsInspectionStartDate;
        private DateTime? _levelsInspectionEndDate = Settings.LevelsInspectionEndDate;

        /// <summary>
        /// Wires the debounce timer and listens to the parent so CanInspectionDate follows the
        /// parent's AutoInspectionDate. Dispose removes the parent subscription. Search
        /// highlighting only works once Init has also been called.
        /// </summary>
        public LevelListViewModel(ProjectDetailViewModel parent, IDatabase database) : base(database)
        {
            Parent = parent;

            _levelDtoCheckTimer.Elapsed += (o, e) =>
            {
                UpdateCheckedLevelsList();
            };

            Parent.PropertyChanged += Parent_PropertyChanged;
        }

        public ProjectDetailViewModel Parent
        {
            get => _parent;
            // CanNew and CanInspectionDate both read Parent, so they are re-raised whenever the
            // parent changes.
            private set
            {
                if (Equals(_parent, value)) return;
                _parent = value;
                OnPropertyChanged(nameof(CanNew));
                OnPropertyChanged(nameof(CanInspectionDate));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// After LoadLevels this collection holds exactly one item, the synthetic root, and every
        /// other node sits below it in ChildItems. LoadLevels clears and refills the collection in
        /// place, so this setter and its notifications run only when a whole new collection is
        /// assigned.
        /// </summary>
        public ObservableCollection<LevelDto> Levels
        {
            get => _levels;
            set
            {
                if (Equals(Levels, value)) return;
                _levels = value;
                OnPropertyChanged(nameof(SearchedLevels));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged();
            }
        }

        public string Search
        {
            get => _search;
            // The comparison is ordinal, so a change of letter case alone still counts as a new
            // search term, even though the matching itself ignores case.
            set
            {
                if (string.Equals(_search, value, StringComparison.Ordinal)) return;
                _search = value;
                OnPropertyChanged(nameof(SearchedLevels));
                OnPropertyChanged();
            }
        }

        public ObservableCollection<LevelDto> SelectedLevels
        {
            get => _selectedLevels;
            // UpdateSelectedLevelsList replaces this collection instead of changing it in place.
            // That makes this setter the single place where every selection-based Can* property is
            // re-raised; adding to or removing from the existing collection would skip those
            // notifications.
            set
            {
                if (Equals(SelectedLevels, value)) return;
                _selectedLevels = value;
                OnPropertyChanged(nameof(CanNew));
                OnPropertyChanged(nameof(CanEdit));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged(nameof(CanInspectionDate));
                OnPropertyChanged(nameof(CanInspectionCycle));
                OnPropertyChanged(nameof(CanTreeWork));
                OnPropertyChanged(nameof(CanDiameterCorrect));
                OnPropertyChanged(nameof(CanMove));
                OnPropertyChanged();
            }
        }

        public ObservableCollection<LevelDto> CheckedLevels
        {
            get => _checkedLevels;
            // Rebuilt by UpdateCheckedLevelsList from the nodes' IsChecked flags, in tree
            // pre-order. HighlightLevel only looks for its target in this list.
            set
            {
                if (Equals(CheckedLevels, value)) return;
                _checkedLevels = value;
                OnPropertyChanged();
            }
        }

        public TreeViewAdvDragDropController DragDropHandler
        {
            get => _dragDropHandler;
            set
            {
                if (Equals(_dragDropHandler, value)) return;
                _dragDropHandler = value;
                OnPropertyChanged();
            }
        }

        public bool EqualsSearch
        {
            get => _equalsSearch;
            // True switches the search from substring matching to whole-name matching; both modes
            // ignore case.
            set
            {
                if (_equalsSearch == value) return;
                _equalsSearch = value;
                OnPropertyChanged(nameof(SearchedLevels));
                OnPropertyChanged();
            }
        }

        public bool LevelsInspection
        {
            get => _levelsInspection;
            // Only LoadLevels reads this flag, so changing it does not update the checkmarks until
            // the tree is loaded again; LevelsISiInspectSettings calls Refresh for that reason.
            set
            {
                if (_levelsInspection == value) return;
                _levelsInspection = value;
                OnPropertyChanged();
            }
        }

        public DateTime? LevelsInspectionStartDate
        {
            get => _levelsInspectionStartDate;
            set
            {
                if (Equals(LevelsInspectionStartDate, value)) return;
                _levelsInspectionStartDate = value;
                OnPropertyChanged();
            }
        }

        public DateTime? LevelsInspectionEndDate
        {
            get => _levelsInspectionEndDate;
            set
            {
                if (Equals(LevelsInspectionEndDate, value)) return;
                _levelsInspectionEndDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed lazily over the whole tree in pre-order, the root included, and compared in
        /// lower case. Example: with Search "park" and names "Park North", "Oak" and "City Park",
        /// substring mode gives ["Park North", "City Park"] in tree order, and whole-name mode
        /// gives none. An empty search gives an empty list. The result stays cached until Init's
        /// handler or LoadLevels clears it, so other changes to the tree do not alter an existing
        /// result.
        /// OnPropertyChanged is raised for it even though it is private.
        /// </summary>
        private List<LevelDto> SearchedLevels
        {
            get
            {
                if (_searchedLevels is null)
                {
                    if (string.IsNullOrEmpty(Search))
                        _searchedLevels = new List<LevelDto>();
                    else if (EqualsSearch)
                        _searchedLevels = Levels.FlattenPreOrder(x => x.ChildItems).Where(y => y.Name.ToLower().Equals(Search.ToLower())).ToList();
                    else _searchedLevels = Levels.FlattenPreOrder(x => x.ChildItems).Where(y => y.Name.ToLower().Contains(Search.ToLower())).ToList();
                }

                return _searchedLevels;
            }
        }

        /// <summary>
        /// Registers a handler on this view model's own PropertyChanged. When Search or
        /// EqualsSearch changes, it clears IsSearched on the previous matches, drops the cache,
        /// recomputes it and flags the new matches. Without this call the cache is cleared only
        /// when the tree is reloaded. Calling it twice registers the handler twice.
        /// </summary>
        public void Init()
        {
            PropertyChanged += (o, e) =>
            {
                switch (e.PropertyName)
                {
                    case nameof(Search):
                    case nameof(EqualsSearch):
                        // The old flags have to be cleared while the old list is still reachable;
                        // once the cache is set to null those nodes can no longer be found.
                        _searchedLevels?.ForEach(x => x.IsSearched = false);
                        _searchedLevels = null;
                        SearchedLevels.ForEach(x => x.IsSearched = true);
                        break;
                }
            };
        }

        public void SearchNext()
        {
            // The single selected node is captured before UnselectAll runs, because UnselectAll
            // triggers rebuilds that leave SelectedLevels empty. With none or several selected,
            // the search starts from the first match.
            LevelDto selected = SelectedLevels.Count == 1 ? SelectedLevels[0] : null;

            UnselectAll();
            if (string.IsNullOrEmpty(Search)) return;

            // Wraps around. Example: with three matches and the third one selected, i becomes 3,
            // which is not less than Count, so the first match is selected. A selection that is
            // not a match also starts at the first match.
            if (SearchedLevels.Count > 0)
            {
                int i = 0;
                if (selected != null && SearchedLevels.Contains(selected))
                    i = SearchedLevels.IndexOf(selected) + 1;


                if (SearchedLevels.Count > i)
                    SearchedLevels[i].IsSelected = true;
                else SearchedLevels.First().IsSelected = true;
            }
        }

        /// <summary>
        /// Mirror of SearchNext going backwards. When nothing matching is selected, i stays 0 and
        /// the first match is chosen, not the last one; only stepping back from the first match
        /// wraps to the last.
        /// </summary>
        public void SearchPrevious()
        {
            LevelDto selected = SelectedLevels.Count == 1 ? SelectedLevels[0] : null;

            UnselectAll();
            if (string.IsNullOrEmpty(Search)) return;

            if (SearchedLevels.Count > 0)
            {
                int i = 0;
                if (selected != null && SearchedLevels.Contains(selected))
                    i = SearchedLevels.IndexOf(selected) - 1;

                // Example: with the first of three matches selected, i becomes -1 and the last
                // match is selected.
                if (i >= 0)
                    SearchedLevels[i].IsSelected = true;
                else SearchedLevels.Last().IsSelected = true;
            }
        }

        /// <summary>
        /// Cancels the tree control's own drop and marks the event handled, so the tree changes
        /// only through MoveLevels, which checks depths and saves to the repository. The target
        /// comes from the DataContext of the TreeViewItemAdv under the cursor; dragged items whose
        /// context is not a LevelDto are dropped from the list. This is async void, so any
        /// exception has to be caught here.
        /// </summary>
        public async void LevelDragEnd(DragTreeViewItemAdvEventArgs e)
        {
            e.Cancel = true;
            e.Handled = true;
            _selectAfterDrop.Clear();

            try
            {
                object draggedOverDataContext = (e.TargetDropItem as TreeViewItemAdv)?.DataContext;
                if (draggedOverDataContext is LevelDto targetLevelDto)
                {
                    if (e.DraggingItems != null)
                    {
                        List<LevelDto> levelDtosToMove = e.DraggingItems
                            .Select(x => x.DataContext as LevelDto)
                            .Where(x => x != null)
                            .ToList();

                        // The target project is always the current one here, so MoveLevels takes
                        // its same-project branch.
                        var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.MovingData"));
                        await MoveLevels(levelDtosToMove, Parent.Project, targetLevelDto, pd.ProgressReporter);
                        pd.CloseDialog();
                    }
                    else _selectAfterDrop.AddRange(SelectedLevels);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                await ShowErrorDialog(exception.Message);
            }
        }

        /// <summary>
        /// Handles records dragged from the inventory item grid, found under the "Records" data
        /// key, onto a tree node. Both item DTO types contribute their Guid and other objects are
        /// ignored. The explicit target means MoveInventoryItems shows no chooser dialog.
        /// </summary>
        public async Task Drop(DragEventArgs e)
        {
            try
            {
                object draggedOverDataContext = (e.OriginalSource as FrameworkElement)?.DataContext;
                if (draggedOverDataContext is LevelDto targetLevelDto)
                {
                    if (e.Data.GetData("Records") is System.Collections.IEnumerable collection)
                    {
                        var inventoryItems = new List<Guid>();
                        foreach (object item in collection)
                        {
                            if (item is InventoryItemDto dto)
                                inventoryItems.Add(dto.Guid);
                            else if (item is InventoryItemTableDto tableDto)
                                inventoryItems.Add(tableDto.Guid);
                        }

                        await MoveInventoryItems(inventoryItems, targetLevelDto);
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
        /// A null GUID removes the current highlight. The same GUID as the current highlight
        /// returns without change. Any other GUID first removes the old highlight and then
        /// highlights a node only if it is both checked and at the project's deepest level;
        /// otherwise no node ends up highlighted.
        /// </summary>
        public void HighlightLevel(Guid? levelGuid)
        {
            if (!levelGuid.HasValue)
            {
                if (_highlightedLevel != null)
                {
                    _highlightedLevel.IsHighlighted = false;
                    _highlightedLevel = null;
                }

                return;
            }

            if (_highlightedLevel != null)
            {
                if (_highlightedLevel.Guid == levelGuid.Value) return;
                _highlightedLevel.IsHighlighted = false;
                _highlightedLevel = null;
            }

            LevelDto newLevel = CheckedLevels.FirstOrDefault(x => x.Guid == levelGuid.Value && x.Depth == Parent.Project.GetMaxLevelDepth());
            if (newLevel != null)
            {
                newLevel.IsHighlighted = true;
                _highlightedLevel = newLevel;
            }
        }

        /// <summary>
        /// Moves inventory items to a leaf level. Without a target it opens a chooser at the last
        /// used project and level, or at the current project; cancelling leaves targetLevel null
        /// and nothing happens. The target must be at the target project's deepest level, otherwise
        /// the call returns silently. Within the same project only the level GUID changes. In
        /// another project the full lookup and custom field remapping runs, and the target
        /// project's tab is reloaded if it is open.
        /// </summary>
        public async Task MoveInventoryItems(List<Guid> inventoryItems, LevelDto targetLevel = null)
        {
            var targetProject = Parent.Project;

            if (targetLevel is null)
            {
                var vm = new LevelChooserViewModel(Database, _lastMoveProjectGuid ?? targetProject.Guid,
                    _lastMoveLevelGuid);
                DialogResult dialogResult = await ShowDialog(vm);
                if (dialogResult.Type == DialogResultType.Ok)
                {
                    targetLevel = vm.SelectedLevel;
                    targetProject = vm.SelectedProject;
                    _lastMoveProjectGuid = targetProject.Guid;
                    _lastMoveLevelGuid = targetLevel.Guid;
                }
            }

            if (targetLevel != null && targetLevel.Depth == targetProject.GetMaxLevelDepth())
            {
                bool duplicates = false;
                // The duplicate check runs on a worker thread. If it reports duplicates, the user
                // must answer Yes, or the move is abandoned before any progress dialog is shown.
                await Task.Run(async () =>
                {
                    duplicates = await Database.Queries.CheckDuplicates(inventoryItems, targetLevel.Guid);
                });

                if (duplicates)
                {
                    DialogResult conf = await ShowConfirmDialog(LocalizationHelper.GetLocalized("Messages.Question"), LocalizationHelper.GetLocalized("Messages.MovedInventoryItemsDuplicate"));
                    if (conf.Type != DialogResultType.Yes) return;
                }

                var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.MovingData"));

                if (targetProject.Guid == Parent.Project.Guid)
                {
                    await Task.Run(() =>
                    {
                        // The target node is looked up in this tree by Guid before the level
                        // change. After the await, the selection moves from the old levels to that
                        // node.
                        _selectAfterDrop.Clear();
                        _selectAfterDrop.Add(FindLevel(targetLevel.Guid));
                        Database.Queries.ChangeLevel(inventoryItems, targetLevel.Guid);
                    });

                    SelectedLevels.ForEach(x => x.IsSelected = false);
                    _selectAfterDrop.ForEach(x => x.IsSelected = true);
                    _selectAfterDrop.Clear();
                }
                else
                {
                    // The target project's tab has to be found and reloaded separately, because
                    // MoveInventoryItemsToProject only refreshes this tree.
                    await MoveInventoryItemsToProject(inventoryItems, targetProject, targetLevel,
                        pd.ProgressReporter);
                    ProjectDetailViewModel targetProjectViewModel =
                        MainWindowViewModel.FindProjectTab(targetProject, Database);
                    if (targetProjectViewModel != null)
                        await targetProjectViewModel.Reload();
                }

                pd.CloseDialog();
            }
        }

        /// <summary>
        /// Returns false and leaves the selection unchanged when the GUID is not in the tree; on
        /// success the found level becomes the only selected node.
        /// </summary>
        public bool SelectLevel(Guid levelGuid)
        {
            LevelDto level = FindLevel(levelGuid);
            if (level != null)
            {
                UnselectAll();
                level.IsSelected = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Collects the deepest-level nodes in pre-order and asks one query which of them hold
        /// inventory items of this project, grouped by LevelGuid. The first leaf in tree order that
        /// has items is selected; if none has items, the first leaf is selected. Other selections
        /// are not cleared first. A tree without leaves stays as it is.
        /// </summary>
        public async Task SelectFirstLeaf()
        {
            var leafs = Levels.FlattenPreOrder(x => x.ChildItems).Where(x => x.Depth == Parent.Project.GetMaxLevelDepth()).ToList();
            var leafGuids = leafs.Select(x => x.Guid).ToList();
            if (leafs.Count > 0)
            {
                List<Guid> hasInventoryItems = await Repository.GetQueryable<iSiMAN5.Data.Models.InventoryItem>().Where(x => x.ProjectGuid == Parent.Project.Guid && leafGuids.Contains(x.LevelGuid))
                                                               .GroupBy(x => x.LevelGuid).Where(x => x.Count() > 0).Select(x => x.Key).ToListAsync();
                bool found = false;
                foreach (LevelDto leaf in leafs)
                {
                    if (hasInventoryItems.Contains(leaf.Guid))
                    {
                        leaf.IsSelected = true;
                        found = true;
                        break;
                    }
                }

                if (!found) leafs.First().IsSelected = true;
            }
        }

        public bool SelectRoot()
        {
            // The first entry of Levels is the synthetic root that represents the project.
            LevelDto root = Levels.FirstOrDefault();
            if (root is not null)
            {
                UnselectAll();
                root.IsSelected = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resets the tree's zoom setting to a factor of one.
        /// </summary>
        public void ScaleIconClicked()
        {
            Settings.LevelListScaleFactor = decimal.One;
        }

        /// <summary>
        /// Opens the date range dialog prefilled with the current filter. Both dates are required,
        /// and the filter can be switched off. On OK the values go to the stored settings and to
        /// the bound properties, and Refresh rebuilds the tree so the checkmarks reflect the new
        /// range.
        /// </summary>
        public async void LevelsISiInspectSettings()
        {
            try
            {
                var vm = new DateRangeDialogViewModel
                {
                    Title = LocalizationHelper.GetLocalized("LevelsInspectionDateRangeTitle"),
                    Message = LocalizationHelper.GetLocalized("Messages.LevelsDateRangeInstructions"),
                    StartDate = LevelsInspectionStartDate,
                    EndDate = LevelsInspectionEndDate,
                    StartInputHint = LocalizationHelper.GetLocalized("StartDate"),
                    EndInputHint = LocalizationHelper.GetLocalized("EndDate"),
                    RequireBoth = true,
                    AllowDisabling = true,
                    Enabled = LevelsInspection,
                    EnableButtonLabel = LocalizationHelper.GetLocalized("EnableInspectionForLevels")
                };

                DialogResult result = await ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    Settings.LevelsInspectionStartDate = vm.StartDate;
                    LevelsInspectionStartDate = vm.StartDate;
                    Settings.LevelsInspectionEndDate = vm.EndDate;
                    LevelsInspectionEndDate = vm.EndDate;
                    Settings.LevelsInspection = vm.Enabled;
                    LevelsInspection = vm.Enabled;
                    await Refresh();
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Loading suppresses LevelPropertyChanged while state is restored onto new nodes, so
        /// setting IsChecked or IsSelected does not start rebuilds or the timer. ResetRepository is
        /// called so the query reads current data rather than earlier cached entities. The root is
        /// synthetic: it is built from a null model, has depth 0 and takes its name from the
        /// project.
        /// </summary>
        private async Task LoadLevels()
        {
            Loading = true;
            ResetRepository();

            var root = new LevelDto(null) { Name = Parent.Project.Name, Depth = 0 };
            PropertyChangedEventManager.AddHandler(root, LevelPropertyChanged, string.Empty);


            Task loadTask = Task.Run(async () =>
            {
                HashSet<Guid> dates = null;
                // The inspection query runs only when the filter is on and at least one date is
                // set. The returned LevelGuid values are gathered into a set, and a leaf shows a
                // checkmark only when its GUID is not in that set.
                if (LevelsInspectionStartDate.HasValue || LevelsInspectionEndDate.HasValue)
                {
                    if (LevelsInspection)
                    {
                        var dax = await Database.Queries.GetLevelsInspectionDateCheck(Parent.Project.Guid,
                            LevelsInspectionStartDate, LevelsInspectionEndDate);
                        dates = new HashSet<Guid>(dax.AsEnumerable().Select(x => x.Field<object>("LevelGuid").ConvertDbValue<Guid>()).Distinct());
                    }
                }

                // Snapshot of the current nodes keyed by Guid, used to carry check, selection and
                // expansion state over to the new nodes. Dictionary.Add throws if one Guid appears
                // twice in the tree.
                var oldTree = new Dictionary<Guid, LevelDto>();
                foreach (LevelDto level in Levels.FlattenPreOrder(x => x.ChildItems))
                {
                    oldTree.Add(level.Guid, level);
                }

                // Sorting by depth ensures each parent is in the dictionary before its children
                // are handled. A level whose parent was not added is skipped by the continue
                // below, and so is its whole subtree, because its children will not find it
                // either.
                var levelItems = Repository.GetQueryable<iSiMAN5.Data.Models.Level>().Where(x => x.LevelSettings.ProjectSettingsGuid == Parent.Project.Guid).Include(x => x.LevelSettings)
                                           .OrderBy(x => x.LevelSettings.Depth).ToList();

                var dictionary = new Dictionary<Guid, LevelDto>();
                foreach (var levelItem in levelItems)
                {
                    LevelDto levelDto = CreateLevelDto(levelItem);

                    if (levelItem.ParentGuid is null)
                        root.AddChild(levelDto);
                    else if (dictionary.ContainsKey(levelItem.ParentGuid.Value))
                        dictionary[levelItem.ParentGuid.Value].AddChild(levelDto);
                    else continue;

                    if (oldTree.ContainsKey(levelDto.Guid))
                    {
                        LevelDto oldLevelDto = oldTree[levelDto.Guid];
                        levelDto.IsChecked = oldLevelDto.IsChecked;
                        levelDto.IsSelected = oldLevelDto.IsSelected;
                        levelDto.IsExpanded = oldLevelDto.IsExpanded;
                    }

                    // Leaf status is taken from the model's ChildLevels collection, not from the
                    // new DTO children, which have not been attached yet at this point.
                    if (dates != null && LevelsInspection && levelItem.ChildLevels.IsEmpty())
                        levelDto.DisplayCheckmark = !dates.Contains(levelItem.Guid);

                    dictionary.Add(levelDto.Guid, levelDto);
                }

                if (LevelsInspection)
                {
                    //zvyraznit nekompletne - podla potomkov
                    foreach (LevelDto level in dictionary.Values.OrderByDescending(x => x.Depth))
                    {
                        if (!dictionary[level.Guid].ChildItems.IsEmpty())
                        {
                            dictionary[level.Guid].DisplayCheckmark = dictionary[level.Guid].ChildItems
                                .Where(x => !x.DisplayCheckmark && x.RecordState == RecordStates.Active)
                                .IsEmpty();
                        }
                    }

                    // The root needs every direct child to have a checkmark, whatever the child's
                    // record state.
                    root.DisplayCheckmark = root.ChildItems.Where(x => !x.DisplayCheckmark).IsEmpty();
                }

                // State of the previous root is carried over when the old tree had one. On a first
                // load the root is simply expanded, so the top level is visible.
                if (oldTree.ContainsKey(Guid.Empty))
                {
                    LevelDto oldLevelDto = oldTree[Guid.Empty];
                    root.IsChecked = oldLevelDto.IsChecked;
                    root.IsSelected = oldLevelDto.IsSelected;
                    root.IsExpanded = oldLevelDto.IsExpanded;
                }
                else root.IsExpanded = true;
            });

            try
            {
                await loadTask;
            }
            catch
            {
                Loading = false;
                throw;
            }

            // The tree control is bound to Levels, so the swap happens on the UI thread; Clear and
            // then Add leaves the root as the only item.
            Execute.OnUIThread(() =>
            {
                Levels.Clear();
                Levels.Add(root);
            });

            _searchedLevels = null;
            SearchedLevels.ForEach(x => x.IsSearched = true);

            // Loading is switched off before the lists are rebuilt. The rebuilds are needed
            // because the flags restored above raised no handler calls while Loading was on.
            Loading = false;
            UpdateCheckedLevelsList();
            UpdateSelectedLevelsList();
        }

        /// <summary>
        /// PropertyChangedEventManager subscribes weakly, so a node does not keep this view model
        /// alive. The empty property name subscribes to every property change; LevelPropertyChanged
        /// filters them.
        /// </summary>
        private LevelDto CreateLevelDto(iSiMAN5.Data.Models.Level level)
        {
            var dto = LevelDto.Create(level);

            PropertyChangedEventManager.AddHandler(dto, LevelPropertyChanged, string.Empty);

            return dto;
        }

        private void UnselectAll()
        {
            // Each flag change rebuilds and replaces SelectedLevels; ForEach keeps going over the
            // collection that existed when it started.
            SelectedLevels.ForEach(x => x.IsSelected = false);
        }

        private void UncheckAll()
        {
            CheckedLevels.ForEach(x => x.IsChecked = false);
        }

        /// <summary>
        /// Ignored while loading. Selection changes rebuild SelectedLevels right away. Check
        /// changes go through the debounce timer, except while the parent has inventory item
        /// loading suspended, in which case CheckedLevels is rebuilt at once.
        /// </summary>
        private void LevelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Loading) return;

            if (e.PropertyName == nameof(LevelDto.IsSelected))
            {
                UpdateSelectedLevelsList();
            }
            else if (e.PropertyName == nameof(LevelDto.IsChecked))
            {
                if (!Parent.InventoryItemLoadingSuspended)
                {
                    _levelDtoCheckTimer.Stop();
                    _levelDtoCheckTimer.Start();
                }
                else UpdateCheckedLevelsList();
            }
        }

        private void UpdateSelectedLevelsList()
        {
            // The list is built in pre-order over the whole tree and assigned only when its
            // contents differ. This avoids a new instance and another round of Can* notifications
            // when a change left the selection as it was.
            ObservableCollection<LevelDto> observableCollection = Levels.FlattenPreOrder(x => x.ChildItems)
                                                                        .Where(y => y.IsSelected).ToObservableCollection();
            if (!SelectedLevels.ContentEquals(observableCollection)) SelectedLevels = observableCollection;
        }

        private void UpdateCheckedLevelsList()
        {
            // Same pattern as UpdateSelectedLevelsList. Subscribers to CheckedLevels see a change
            // only when the set of checked nodes, or their order, actually differs.
            ObservableCollection<LevelDto> observableCollection = Levels.FlattenPreOrder(x => x.ChildItems)
                                                                        .Where(y => y.IsChecked).ToObservableCollection();
            if (!CheckedLevels.ContentEquals(observableCollection)) CheckedLevels = observableCollection;
        }

        /// <summary>
        /// Collects the deepest-level nodes below each selected level, including a selected leaf
        /// itself. The Contains check removes overlaps. Example: with the root and one leaf both
        /// selected, every leaf is returned exactly once.
        /// </summary>
        private List<LevelDto> GetSelectedLeafs()
        {
            var ret = new List<LevelDto>();
            foreach (LevelDto selectedLevel in SelectedLevels)
            {
                selectedLevel.FlattenPreOrder(x => x.ChildItems).Where(x => x.Depth == Parent.Project.GetMaxLevelDepth())
                             .ForEach(x => { if (!ret.Contains(x)) ret.Add(x); });
            }

            return ret;
        }

        /// <summary>
        /// The move only runs when all levels share one depth above 0, so the root cannot move;
        /// when at least one of them is not already under the target; and when the depths fit.
        /// Example: the source has a maximum depth of 3 and the levels are at depth 2, so 3-2=1. In
        /// a target project with a maximum depth of 3, the target must be at depth 1, since
        /// 3-1-1=1. The moved levels then sit one step below the target and their leaves stay at
        /// leaf depth. If any condition fails, nothing happens.
        /// </summary>
        private async Task MoveLevels(List<LevelDto> levels, ProjectDto targetProject, LevelDto targetLevel, IProgress<ProgressState> progress)
        {
            if (levels.Count > 0 && targetProject != null && targetLevel != null)
            {
                int srcMaxDepth = Parent.Project.GetMaxLevelDepth();
                int targetReverseDepth = targetProject.GetMaxLevelDepth() - targetLevel.Depth;

                if (levels.All(x => x.Depth > 0 && x.Depth == levels.First().Depth) &&
                    levels.Any(x => !ReferenceEquals(x.ParentItem, targetLevel)) &&
                    levels.All(x => srcMaxDepth - x.Depth == targetReverseDepth - 1))
                {
                    if (targetProject.Guid == Parent.Project.Guid)
                    {
                        int i = 0;
                        foreach (LevelDto level in levels)
                        {
                            progress.Report(ProgressState.Create(levels.Count, i, 100, 0, 0));
                            // Nodes are moved in the tree and the model's ParentLevel is set, so
                            // the single SaveAsync after the loop saves every reparenting
                            // together.
                            level.ParentItem?.RemoveChild(level);
                            targetLevel.AddChild(level);
                            level.ModelObject.ParentLevel = targetLevel.ModelObject;
                            i++;
                        }

                        await Repository.SaveAsync();
                    }
                    else
                    {
                        await MoveLevelsToProject(levels, targetProject, targetLevel, progress);
                        ProjectDetailViewModel targetProjectViewModel =
                            MainWindowViewModel.FindProjectTab(targetProject, Database);
                        if (targetProjectViewModel != null)
                            await targetProjectViewModel.Reload();
                    }

                    // Final progress report after either branch has finished.
                    progress.Report(ProgressState.Create(100));
                }
            }
        }

        /// <summary>
        /// Uses two repositories, both with the record state filter turned off. oldRepository loads
        /// the target project's settings and all source levels, including their custom field data,
        /// and tracks the changes. newRepository only inserts and saves missing custom field
        /// settings right away; each one is then attached to oldRepository so the levels can refer
        /// to it. Levels that cannot be found in the loaded list are skipped. Progress is split
        /// into 10 % for the levels and 90 % for the items.
        /// </summary>
        private async Task MoveLevelsToProject(List<LevelDto> levels, ProjectDto targetProject, LevelDto targetLevel, IProgress<ProgressState> progress)
        {
            await Task.Run(async () =>
            {
                using var oldRepository = Database.GetRepository();
                oldRepository.Context.RecordStateFilterEnabled = false;
                using var newRepository = Database.GetRepository();
                iSiMAN5.Data.Models.Project targetProjectItem = await oldRepository.GetQueryable<iSiMAN5.Data.Models.Project>().Where(x => x.Guid == targetProject.Guid)
                                                                                   .Include(x => x.ProjectSettings.LevelSettings)
                                                                                   .Include(x => x.ProjectSettings.LevelSettings.Select(y => y.UdfSettings))
                                                                                   .Include(x => x.ProjectSettings.UdfSettings)
                                                                                   .FirstOrDefaultAsync();
                if (targetProjectItem is null)
                    throw new ISiManException("Target project not found");

                targetProject = ProjectDto.Create(targetProjectItem);
                List<iSiMAN5.Data.Models.Level> levelItems = await oldRepository.GetQueryable<iSiMAN5.Data.Models.Project>().Where(x => x.Guid == Parent.Project.Guid)
                                                  .SelectMany(x => x.ProjectSettings.LevelSettings.SelectMany(y => y.Levels)).Include(x => x.LevelSettings).Include(x => x.LevelSettings.UdfSettings).Include(x => x.UdfData)
                                                  .ToListAsync();

                int maxDepth = Parent.Project.GetMaxLevelDepth();
                var leafGuids = new List<Guid>();
                int j = 0;
                foreach (LevelDto level in levels)
                {
                    progress.Report(ProgressState.Create(levels.Count, j, 10, 0, 0));
                    // Offset that converts a source depth into a target depth. Example: a depth-2
                    // level moved under a depth-1 target gives 1+1-2=0. The same level moved under
                    // the target root gives 0+1-2=-1, so its depth-3 descendants map to target
                    // depth 2.
                    int levelDepthDifference = targetLevel.Depth + 1 - level.Depth;
                    iSiMAN5.Data.Models.Level levelItem = levelItems.FirstOrDefault(x => x.Guid == level.Guid);
                    if (levelItem is null)
                    {
                        j++;
                        continue;
                    }

                    // Depth 0 is the synthetic root, which has no database row, so levels placed
                    // under it get no parent.
                    levelItem.ParentGuid = targetLevel.Depth == 0 ? null : targetLevel.Guid;

                    var itemLevelSettings = levelItem.FlattenPreOrder(x => x.ChildLevels).ToList();
                    foreach (iSiMAN5.Data.Models.Level levelItem1 in itemLevelSettings)
                    {
                        // Leaves are counted against the source project's maximum depth; their
                        // inventory items are moved in the step after the loop.
                        if (levelItem1.LevelSettings.Depth == maxDepth)
                            leafGuids.Add(levelItem1.Guid);

                        // Each descendant takes the target project's level settings at its shifted
                        // depth. Its custom field data is then linked to the target level settings
                        // whose custom field has the same name and record state.
                        LevelSettings targetLevelSettings = targetProjectItem.ProjectSettings.LevelSettings.FirstOrDefault(x => x.Depth == levelItem1.LevelSettings.Depth + levelDepthDifference);
                        levelItem1.LevelSettings = targetLevelSettings;
                        foreach (LevelUdfData udf in levelItem1.UdfData)
                        {
                            LevelUdfSettings targetUdfSettings =
                                targetLevelSettings.UdfSettings.FirstOrDefault(x =>
                                    x.Name == udf.LevelUdfSettings.Name &&
                                    x.RecordState == udf.LevelUdfSettings.RecordState);

                            // v pripade ze sa nenasiel vytvorime ho
                            if (targetUdfSettings is null)
                            {
                                targetUdfSettings = udf.LevelUdfSettings.Clone();
                                targetUdfSettings.LevelSettingsGuid = targetLevelSettings.Guid;
                                newRepository.Insert(targetUdfSettings);
                                await newRepository.SaveAsync();
                                oldRepository.Attach(targetUdfSettings);
                                targetLevelSettings.UdfSettings.Add(targetUdfSettings);
                            }

                            udf.LevelUdfSettings = targetUdfSettings;
                        }
                    }

                    j++;
                }

                await oldRepository.SaveAsync();
                progress.Report(ProgressState.Create(10));

                // Subquery that selects every inventory item in the collected leaves. The same
                // string is used as the filter value for all later updates.
                string condition = "SELECT \"Guid\" FROM \"D_InventoryItem\" WHERE \"LevelGuid\" IN (" + string.Join(",", leafGuids.Select(x => $"'{x}'")) + ")";

                // The target level is null, so the items keep their LevelGuid; the moved levels
                // themselves now belong to the target project.
                await MoveInventoryItems(condition, targetProject, null, new Progress<int>(x => progress.Report(ProgressState.Create(1, 0, 90, 10, x))));

                await oldRepository.SaveAsync();
            });

            // Reloads this tree, since the moved levels no longer belong to the current project.
            await Refresh();
        }

        /// <summary>
        /// Reloads the target project with its level settings, custom field settings and level
        /// custom field settings, with the record state filter off, and rebuilds the ProjectDto
        /// from it. Lookup values and custom fields are therefore matched against the complete
        /// target project, not a partly loaded DTO. Passing the target level means the items'
        /// LevelGuid is updated as well.
        /// </summary>
        private async Task MoveInventoryItemsToProject(List<Guid> inventoryItems, ProjectDto targetProject, LevelDto targetLevel, IProgress<ProgressState> progress)
        {
            await Task.Run(async () =>
            {
                using var repository = Database.GetRepository();
                repository.Context.RecordStateFilterEnabled = false;
                iSiMAN5.Data.Models.Project target = await repository.GetQueryable<iSiMAN5.Data.Models.Project>().Where(x => x.Guid == targetProject.Guid)
                                                                     .Include(x => x.ProjectSettings.LevelSettings)
                                                                     .Include(x => x.ProjectSettings.LevelSettings.Select(y => y.UdfSettings))
                                                                     .Include(x => x.ProjectSettings.UdfSettings)
                                                                     .FirstOrDefaultAsync();
                if (target is null)
                    throw new ISiManException("Target project not found");

                targetProject = ProjectDto.Create(target);
                // Subquery that selects exactly the given items; it is used as the filter value
                // for every update that follows.
                string condition = "SELECT \"Guid\" FROM \"D_InventoryItem\" WHERE \"Guid\" IN (" + string.Join(",", inventoryItems.Select(x => $"'{x}'")) + ")";

                await MoveInventoryItems(condition, targetProject, targetLevel, new Progress<int>(x => progress.Report(ProgressState.Create(1, 0, 100, 0, x))));

                await repository.SaveAsync();
            });

            await Refresh();
        }

        private LevelDto FindLevel(Guid guid) => Levels.FlattenPreOrder(x => x.ChildItems).FirstOrDefault(x => x.Guid == guid);

        /// <summary>
        /// Builds a list of column updates, each holding a table, a column, a new value and filter
        /// conditions, and applies them in one UpdateData call. Items are filtered by Guid; child
        /// tables are filtered by InventoryItemGuid. Every mapping is computed from the current
        /// values before anything is written, because writing first would change the data these
        /// queries read. SaveAsync runs before UpdateData so the inserted custom field settings and
        /// work orders exist before rows point to them. Finally, work order costs are recalculated
        /// in both projects.
        /// </summary>
        private async Task MoveInventoryItems(string condition, ProjectDto targetProject, LevelDto targetLevel, IProgress<int> progress)
        {
            using IRepository repo = Database.GetRepository();

            repo.Context.RecordStateFilterEnabled = false;

            var updates = new List<(string TableName, string ColumnName, object NewValue, List<(string Column, object Value)> UpdateConditions)>();
            var inventoryItemCondition = new List<(string Column, object Value)>
            {
                ("Guid", condition)
            };

            var childCondition = new List<(string Column, object Value)>
            {
                ("InventoryItemGuid", condition)
            };

            // Moves the items themselves into the target project, and to the target level only
            // when one is given.
            updates.Add(("D_InventoryItem", "ProjectGuid", targetProject.Guid, inventoryItemCondition));
            if (targetLevel != null)
                updates.Add(("D_InventoryItem", "LevelGuid", targetLevel.Guid, inventoryItemCondition));

            // Each lookup column adds one update per distinct value found on the selected items,
            // and each update maps that value to the matching value in the target project.
            updates.AddRange(await GetLookuptableFixUpdates<PlantSpeciesDto>(targetProject, "D_InventoryItem", "PlantSpeciesGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<AgeClassDto>(targetProject, "D_InventoryItem", "AgeClassGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<LongevityDto>(targetProject, "D_InventoryItem", "LongevityGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<CompactionDto>(targetProject, "D_InventoryItem", "CompactionGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<SurfaceSealingDto>(targetProject, "D_InventoryItem", "SurfaceSealingGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<TreeSiteDto>(targetProject, "D_InventoryItem", "TreeSiteGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<SafetyExpectationDto>(targetProject, "D_InventoryItem", "SafetyExpectationGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<LocationDto>(targetProject, "D_InventoryItem", "LocationGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<TrafficFrequencyDto>(targetProject, "D_InventoryItem", "TrafficFrequencyGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<AmenityValueDto>(targetProject, "D_InventoryItem", "AmenityValueGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<HistoricalValueDto>(targetProject, "D_InventoryItem", "HistoricalValueGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<ProtectionStatusDto>(targetProject, "D_InventoryItem", "ProtectionStatusGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<OwnerDto>(targetProject, "D_InventoryItem", "OwnerGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<NeighborhoodDto>(targetProject, "D_InventoryItem", "NeighborhoodGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<HealthHazardDto>(targetProject, "D_InventoryItem", "HealthHazardGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<ShootLengthDto>(targetProject, "D_InventoryItem", "ShootLengthGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<ShootGrowthDto>(targetProject, "D_InventoryItem", "ShootGrowthGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<StemGrowthDto>(targetProject, "D_InventoryItem", "StemGrowthGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<ShootPatternDto>(targetProject, "D_InventoryItem", "ShootPatternGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<BudQuantityDto>(targetProject, "D_InventoryItem", "BudQuantityGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<CrownSectorDto>(targetProject, "D_InventoryItem", "CrownSectorGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<CrownLevelDto>(targetProject, "D_InventoryItem", "CrownLevelGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<StemFluxDto>(targetProject, "D_InventoryItem", "StemFluxGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<StemSpreclesDto>(targetProject, "D_InventoryItem", "StemSpreclesGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<DefoliationDto>(targetProject, "D_InventoryItem", "DefoliationGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<BarkDto>(targetProject, "D_InventoryItem", "BarkGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<BranchesDto>(targetProject, "D_InventoryItem", "BranchesGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<HabitatValueDto>(targetProject, "D_InventoryItem", "HabitatValueGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<CrownShapeDto>(targetProject, "D_InventoryItem", "CrownShapeGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<RootSystemDto>(targetProject, "D_InventoryItem", "RootSystemGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<BioticDamageDto>(targetProject, "D_InventoryItem", "BioticDamageGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<AbioticDamageDto>(targetProject, "D_InventoryItem", "AbioticDamageGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<TreeAssociateDto>(targetProject, "D_InventoryItem", "TreeAssociateGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<InspectionCycleDto>(targetProject, "D_InventoryItem", "InspectionCycleGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<GroupTypeDto>(targetProject, "D_InventoryItem", "GroupTypeGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<ShrubHeightClassDto>(targetProject, "D_InventoryItem", "ShrubHeightClassGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<ShrubDamageDto>(targetProject, "D_InventoryItem", "ShrubDamageGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<ShrubTypeDto>(targetProject, "D_InventoryItem", "ShrubTypeGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<HabitatDto>(targetProject, "D_InventoryItem", "HabitatGuid", inventoryItemCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<CodominantsDescriptionDto>(targetProject, "D_InventoryItem", "CodominantsDescriptionGuid", inventoryItemCondition, repo));

            progress.Report(10);

            // Custom field data rows are filtered by InventoryItemGuid, so they use
            // childCondition.
            updates.AddRange(await GetUdfFixUpdates(targetProject, childCondition, repo));

            progress.Report(20);

            // Child tables that belong to the items are remapped in the same way: group species,
            // pathogens and works.
            updates.AddRange(await GetLookuptableFixUpdates<PlantSpeciesDto>(targetProject, "D_InventoryItemGroupSpecies", "PlantSpeciesGuid", childCondition, repo));

            progress.Report(30);

            updates.AddRange(await GetLookuptableFixUpdates<PathogenDto>(targetProject, "D_TreePathogen", "PathogenGuid", childCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<PathogenDirectionDto>(targetProject, "D_TreePathogen", "PathogenDirectionGuid", childCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<PathogenImpactDto>(targetProject, "D_TreePathogen", "PathogenImpactGuid", childCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<PathogenLocationDto>(targetProject, "D_TreePathogen", "PathogenLocationGuid", childCondition, repo));

            progress.Report(40);

            updates.AddRange(await GetLookuptableFixUpdates<TechnologyDto>(targetProject, "D_Work", "TechnologyGuid", childCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<PriorityDto>(targetProject, "D_Work", "PriorityGuid", childCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<ExecutionDto>(targetProject, "D_Work", "ExecutionGuid", childCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<ToolAdviceDto>(targetProject, "D_Work", "ToolAdviceGuid", childCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<AccessDto>(targetProject, "D_Work", "AccessGuid", childCondition, repo));
            updates.AddRange(await GetLookuptableFixUpdates<WorkLimitationsDto>(targetProject, "D_Work", "WorkLimitationsGuid", childCondition, repo));
            // Work orders are handled last among the work columns. Missing orders are cloned into
            // the target project, and the repo saves them before UpdateData.
            updates.AddRange(await GetWorkOrderFixUpdates(targetProject, childCondition, repo));

            progress.Report(50);

            // Files are moved only when multimedia is kept in an existing directory. An attachment
            // is included when it belongs to one of the items, or to a work of one of those items.
            if (Database.Multimedia.StorageType == MultimediaStorage.StorageTypes.External && Database.Multimedia.Exists)
            {
                var attachmentConditions = new List<(string Column, object Value)>
                    {
                        ("InventoryItemGuid", condition),
                        ("WorkGuid", "SELECT \"Guid\" FROM \"D_Work\" WHERE \"InventoryItemGuid\" IN (" + condition +
                                     ")")
                    };

                var attachments = await repo.Database.Queries.GetAttachmentsMoveData(attachmentConditions);
                foreach ((Guid _, string path) in attachments)
                {
                    Database.Multimedia.MoveData(path, Parent.Project.ModelObject, targetProject.ModelObject);
                }
            }

            progress.Report(60);

            await repo.SaveAsync();

            progress.Report(65);

            // UpdateData reports progress from 0 to 100, which is scaled into 65–100. Example: 50
            // gives ceil(65 + 17.5) = 83.
            await repo.Database.Queries.UpdateData(updates, new Progress<int>(x =>
            {
                progress.Report((int)Math.Ceiling(65 + 35 * x / (decimal)100));
            }));

            // Costs are recalculated in both projects, because the moved works leave the source
            // work orders and join target work orders.
            await repo.Database.Queries.UpdateWorkOrderCosts(Parent.Project.Guid);
            await repo.Database.Queries.UpdateWorkOrderCosts(targetProject.Guid);

            progress.Report(100);
        }

        /// <summary>
        /// Reads each distinct value of the column among the matched rows. A value may come back as
        /// a Guid or as text; text is parsed into a Guid. FindSimilarLookuptableValue finds the
        /// target project's match for the value, judged against the source project. Each update
        /// receives a copy of the conditions plus (column, old value), so it only changes rows that
        /// held that value. Example: two items with species X and one with species Y give two
        /// updates, X to X′ and Y to Y′.
        /// </summary>
        private async Task<List<(string TableName, string ColumnName, object NewValue, List<(string Column, object Value)> UpdateConditions)>> GetLookuptableFixUpdates<T>(ProjectDto targetProject, string table, string column, List<(string Column, object Value)> conditions, IRepository repo) where T : BaseModelDto
        {
            var ret = new List<(string TableName, string ColumnName, object NewValue, List<(string Column, object Value)> UpdateConditions)>();

            foreach (object current in await repo.Database.Queries.GetUniqueData(table, column, conditions))
            {
                Guid? guid = current as Guid?;
                guid ??= new Guid(current.ToString());

                Guid? newGuid = targetProject.FindSimilarLookuptableValue<T>(guid, Parent.Project, repo);

                // The list is copied so the conditions shared by all callers are not changed.
                var updatedConditions = conditions.ToList();
                updatedConditions.Add((column, current));

                ret.Add((table, column, newGuid, updatedConditions));
            }

            return ret;
        }

        /// <summary>
        /// Remaps the custom field settings used by the items' custom field data. A value that does
        /// not belong to the current project's settings produces no update. A matching target
        /// setting, found by name and record state, has its tree, tree group, shrub and shrub group
        /// flags combined with OR, so it covers every type that either side covered. When no match
        /// exists, the setting is cloned into the target project, inserted into repo and added to
        /// the target DTO, so later lookups in the same run find it.
        /// </summary>
        private async Task<List<(string TableName, string ColumnName, object NewValue, List<(string Column, object Value)> UpdateConditions)>> GetUdfFixUpdates(ProjectDto targetProject, List<(string Column, object Value)> conditions, IRepository repo)
        {
            var ret = new List<(string TableName, string ColumnName, object NewValue, List<(string Column, object Value)> UpdateConditions)>();

            string table = "D_UdfData";
            string column = "UdfSettingsGuid";

            foreach (object current in await repo.Database.Queries.GetUniqueData(table, column, conditions))
            {
                Guid? guid = current as Guid?;
                guid ??= new Guid(current.ToString());

                // Najst pouzity udf
                ProjectUdfSettingsDto sourceUdfSettings =
                    Parent.Project.UdfSettings.FirstOrDefault(x => x.Guid == guid);

                Guid? newGuid = null;

                if (sourceUdfSettings != null)
                {
                    ProjectUdfSettings targetUdfSettings = targetProject.UdfSettings.FirstOrDefault(x =>
                            x.Name == sourceUdfSettings.Name && x.ModelObject.RecordState == sourceUdfSettings.ModelObject.RecordState)
                        ?.ModelObject;

                    // v pripade ze sa nenasiel vytvorime ho
                    if (targetUdfSettings != null)
                    {
                        targetUdfSettings.ForTree = sourceUdfSettings.ForTree || targetUdfSettings.ForTree;
                        targetUdfSettings.ForTreeGroup = sourceUdfSettings.ForTreeGroup || targetUdfSettings.ForTreeGroup;
                        targetUdfSettings.ForShrub = sourceUdfSettings.ForShrub || targetUdfSettings.ForShrub;
                        targetUdfSettings.ForShrubGroup = sourceUdfSettings.ForShrubGroup || targetUdfSettings.ForShrubGroup;
                        newGuid = targetUdfSettings.Guid;
                    }
                    else
                    {
                        targetUdfSettings = sourceUdfSettings.ModelObject.Clone();
                        targetUdfSettings.ProjectSettingsGuid = targetProject.Guid;
                        repo.Insert(targetUdfSettings);
                        targetProject.UdfSettings.Add(new ProjectUdfSettingsDto(targetUdfSettings));
                        newGuid = targetUdfSettings.Guid;
                    }

                    var updatedConditions = conditions.ToList();
                    updatedConditions.Add((column, current));
                    ret.Add((table, column, newGuid, updatedConditions));
                }
            }

            return ret;
        }

        /// <summary>
        /// Loads every work order of both projects once, then maps each distinct WorkOrderGuid of
        /// the items' works. An existing target order with the same number and record state is
        /// reused. Otherwise the source order is cloned into the target project, its contractor is
        /// mapped to the matching target contractor, and the clone is inserted into repo, which the
        /// caller saves before the updates are applied. Values that do not belong to a source work
        /// order produce no update.
        /// </summary>
        private async Task<List<(string TableName, string ColumnName, object NewValue, List<(string Column, object Value)> UpdateConditions)>> GetWorkOrderFixUpdates(ProjectDto targetProject, List<(string Column, object Value)> conditions, IRepository repo)
        {
            var ret = new List<(string TableName, string ColumnName, object NewValue, List<(string Column, object Value)> UpdateConditions)>();

            string table = "D_Work";
            string column = "WorkOrderGuid";

            List<object> currentValues = await repo.Database.Queries.GetUniqueData(table, column, conditions);

            IEnumerable<WorkOrder> sourceWorkOrders = await repo.FindAllAsync<WorkOrder>(x => x.ProjectGuid == Parent.Project.Guid);

            IEnumerable<WorkOrder> targetWorkOrders = await repo.FindAllAsync<WorkOrder>(x => x.ProjectGuid == targetProject.Guid);

            foreach (object current in currentValues)
            {
                Guid? guid = current as Guid?;
                guid ??= new Guid(current.ToString());

                WorkOrder sourceWorkOrder = sourceWorkOrders.FirstOrDefault(x => x.Guid == guid);

                Guid? newGuid = null;

                if (sourceWorkOrder != null)
                {
                    WorkOrder targetWorkOrder = targetWorkOrders.FirstOrDefault(x => x.Number == sourceWorkOrder.Number && x.RecordState == sourceWorkOrder.RecordState);

                    if (targetWorkOrder != null)
                    {
                        newGuid = targetWorkOrder.Guid;
                    }
                    else
                    {
                        targetWorkOrder = sourceWorkOrder.Clone();
                        targetWorkOrder.ProjectGuid = targetProject.Guid;
                        targetWorkOrder.ContractorGuid = targetProject.FindSimilarLookuptableValue<ContractorDto>(sourceWorkOrder.ContractorGuid, Parent.Project, repo);
                        repo.Insert(targetWorkOrder);
                        newGuid = targetWorkOrder.Guid;
                    }

                    var updatedConditions = conditions.ToList();
                    updatedConditions.Add((column, current));
                    ret.Add((table, column, newGuid, updatedConditions));
                }
            }

            return ret;
        }

        /// <summary>
        /// Adds a child below the single selected level. CanNew guarantees that the project defines
        /// a deeper level. On OK all selections and checks are cleared, the saved level is loaded
        /// through the repository, and its node is attached, checked and selected. Loading is off
        /// at this point, so the node's handlers rebuild both lists and the new level becomes the
        /// only checked and selected node.
        /// </summary>
        public async void New()
        {
            if (CanNew)
            {
                LevelDto parent = SelectedLevels[0];

                var vm = new LevelEditViewModel(Database, parent.ModelObject, Parent.Project, false);

                DialogResult result = await Parent.MainWindow.ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    UnselectAll();
                    UncheckAll();
                    iSiMAN5.Data.Models.Level levelItem = await Repository.GetAsync(vm.Level);
                    LevelDto levelDto = CreateLevelDto(levelItem);
                    parent.AddChild(levelDto);
                    levelDto.IsChecked = true;
                    levelDto.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// True only when one level is selected and the project has level settings for the next
        /// depth down. A selection at the deepest level therefore disables it.
        /// </summary>
        public bool CanNew => SelectedLevels.Count == 1 && Parent?.Project?.GetLevelSettings(SelectedLevels[0].Depth + 1) != null;

        public async void Edit()
        {
            if (CanEdit)
            {
                LevelDto level = SelectedLevels[0];
                // The root represents the project itself, so editing it opens the project settings
                // instead of the level editor.
                if (level.Depth == 0)
                {
                    Parent.ProjectSettings();
                    return;
                }

                var vm = new LevelEditViewModel(Database, level.ModelObject, Parent.Project, true);

                DialogResult result = await Parent.MainWindow.ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    // Copies the edited values onto the existing node, so the tree shows the
                    // change without a reload.
                    vm.Level.MapTo(level);
                }
            }
        }

        public bool CanEdit => SelectedLevels.Count == 1;

        /// <summary>
        /// The confirmation text names the single selected level or gives the count. The selected
        /// levels are set to the Deleted record state through one query on a worker thread, and the
        /// tree is then reloaded from the database.
        /// </summary>
        public async void Delete()
        {
            try
            {
                if (CanDelete)
                {
                    string msg;
                    if (SelectedLevels.Count == 1)
                        msg = LocalizationHelper.GetLocalized("LevelPlusName", SelectedLevels[0].Name);
                    else
                        msg = LocalizationHelper.GetLocalized("SelectedLevelsPlusCount", SelectedLevels.Count.ToString());

                    DialogResult result = await Parent.MainWindow.ShowDeleteDialog(msg);
                    if (result.Type == DialogResultType.Yes)
                    {
                        var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));
                        var guidsToDelete = SelectedLevels.Select(x => x.Guid).ToList();
                        await Task.Run(async () =>
                        {
                            await Database.Queries.LevelChangeState(guidsToDelete, RecordStates.Deleted);
                        });

                        await LoadLevels();
                        pd.CloseDialog();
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
        /// The root can never be deleted, so a selection that includes it disables the action.
        /// </summary>
        public bool CanDelete => SelectedLevels.Count > 0 && !Levels[0].IsSelected;

        public async void InspectionDate()
        {
            if (CanInspectionDate)
            {
                try
                {
                    // Leaves are collected before the dialog opens, so the message can show how
                    // many leaf levels will get the new date.
                    var leafLevelsGuids = GetSelectedLeafs().Select(x => x.Guid).ToList();
                    var vm = new DateDialogViewModel
                    {
                        Title = LocalizationHelper.GetLocalized("InspectionDateTitle"),
                        Message = LocalizationHelper.GetLocalized("Messages.LevelsInspectionDateInstructions", leafLevelsGuids.Count.ToString()),
                        InputHint = LocalizationHelper.GetLocalized("InspectionDate")
                    };

                    var result = await ShowDialog(vm);
                    if (result.Type == DialogResultType.Ok)
                    {
                        var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));
                        await Task.Run(() =>
                        {
                            if (leafLevelsGuids != null && leafLevelsGuids.Count > 0)
                                Database.Queries.InspectionDateLevel(leafLevelsGuids, vm.Value);
                        });

                        await LoadLevels();
                        pd.CloseDialog();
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
        /// Also false while the parent sets inspection dates automatically; Parent_PropertyChanged
        /// re-raises this property when that setting changes.
        /// </summary>
        public bool CanInspectionDate => SelectedLevels.Count > 0 && Parent != null && !Parent.AutoInspectionDate;

        public async void InspectionCycle()
        {
            if (CanInspectionCycle)
            {
                try
                {
                    // The dialog offers the project's inspection cycles. The chosen cycle's Guid
                    // is applied to every leaf below the selection.
                    var vm = new InspectionCycleViewModel(Parent.Project);
                    var result = await ShowDialog(vm);
                    if (result.Type == DialogResultType.Ok)
                    {
                        var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));
                        await Task.Run(() =>
                        {
                            var leafLevelsGuids = GetSelectedLeafs().Select(x => x.Guid).ToList();
                            if (leafLevelsGuids != null && leafLevelsGuids.Count > 0)
                                Database.Queries.InspectionCycleLevel(leafLevelsGuids, vm.SelectedItem.Guid);
                        });

                        await LoadLevels();
                        pd.CloseDialog();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanInspectionCycle => SelectedLevels.Count > 0;

        public async void TreeWork()
        {
            if (CanTreeWork)
            {
                try
                {
                    var vm = new WorkEditViewModel(Parent.Project);
                    var result = await ShowDialog(vm);
                    if (result.Type == DialogResultType.Ok)
                    {
                        var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));
                        await Task.Run(async () =>
                        {
                            var leafLevelsGuids = GetSelectedLeafs().Select(x => x.Guid).ToList();

                            if (leafLevelsGuids.Count > 0)
                            {
                                // The dialog's work DTO is copied onto a new Work entity, and the
                                // query receives it together with the types the chosen technology
                                // supports.
                                var work = new Work();
                                vm.Work.MapToModelObject(work);
                                await Database.Queries.TreeWorkLevel(leafLevelsGuids, work, vm.Work.TechnologyDto.GetSupportedTypes());
                            }
                        });
                        
                        await LoadLevels();
                        pd.CloseDialog();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanTreeWork => SelectedLevels.Count > 0;

        public async void DiameterCorrect()
        {
            if (CanDiameterCorrect)
            {
                try
                {
                    // The dialog's CircumferenceToDiameter choice is passed to the correction
                    // query for all leaves below the selection.
                    var vm = new DiameterCorrectionViewModel();
                    DialogResult result = await ShowDialog(vm);
                    if (result.Type == DialogResultType.Ok)
                    {
                        var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));
                        await Task.Run(() =>
                        {
                            var leafLevelsGuids = GetSelectedLeafs().Select(x => x.Guid).ToList();
                            if (leafLevelsGuids != null && leafLevelsGuids.Count > 0)
                                Database.Queries.DiameterCorrect(leafLevelsGuids, true, vm.CircumferenceToDiameter);
                        });

                        await LoadLevels();
                        pd.CloseDialog();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanDiameterCorrect => SelectedLevels.Count > 0;

        public async void SearchReplace()
        {
            try
            {
                // Works on all selected levels, with no Can* guard; the tree is reloaded only when
                // the dialog ends with OK.
                List<Guid> guids = SelectedLevels.Select(x => x.Guid).ToList();

                var vm = new SearchReplaceViewModel(Database, Parent.Project.Guid, guids);

                DialogResult result = await ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                    await LoadLevels();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Wraps LoadLevels in logging and an error dialog. The cross-project moves and the
        /// inspection settings use it to rebuild the tree.
        /// </summary>
        public async Task Refresh()
        {
            try
            {
                await LoadLevels();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public async void Move()
        {
            if (CanMove)
            {
                try
                {
                    var levelsToMove = SelectedLevels.ToList();
                    // Distance from the selected levels to the leaf depth, given to the chooser.
                    // Example: a maximum depth of 3 and levels at depth 2 give 1.
                    int srcReverseDepth = Parent.Project.GetMaxLevelDepth() - levelsToMove.First().Depth;
                    var vm = new LevelChooserViewModel(Database, _lastMoveProjectGuid ?? Parent.Project.Guid,
                        _lastMoveLevelGuid, srcReverseDepth);
                    DialogResult dialogResult = await ShowDialog(vm);
                    if (dialogResult.Type == DialogResultType.Ok)
                    {
                        var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.MovingData"));
                        ProjectDto projectDto = vm.SelectedProject;
                        LevelDto levelDto = vm.SelectedLevel;
                        _lastMoveProjectGuid = projectDto.Guid;
                        _lastMoveLevelGuid = levelDto.Guid;
                        // For a target in the same project, the live project DTO and this tree's
                        // own node are used in place of the chooser's copies. MoveLevels compares
                        // ParentItem by reference and reparents nodes in this tree, so a separate
                        // instance would not work.
                        if (vm.SelectedProject.Guid == Parent.Project.Guid)
                        {
                            projectDto = Parent.Project;
                            levelDto = FindLevel(levelDto.Guid);
                        }
                        await MoveLevels(levelsToMove, projectDto, levelDto, pd.ProgressReporter);

                        // The moved nodes are selected again after the move. In a same-project
                        // move they are the same instances, now under the new parent.
                        UnselectAll();
                        levelsToMove.ForEach(x => x.IsSelected = true);
                        pd.CloseDialog();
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
        /// Uses the same depth rule as the first check in MoveLevels: everything selected must
        /// share one depth above the root.
        /// </summary>
        public bool CanMove => SelectedLevels.Count > 0 &&
                               SelectedLevels.All(x => x.Depth > 0 &&
                                                       x.Depth == SelectedLevels.First().Depth);

        /// <summary>
        /// Only AutoInspectionDate is passed on, because it is the only parent property a Can*
        /// value here depends on.
        /// </summary>
        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProjectDetailViewModel.AutoInspectionDate))
                OnPropertyChanged(nameof(CanInspectionDate));
        }

        /// <summary>
        /// Removes the subscription to the parent, so the parent no longer holds a reference to
        /// this view model. Setting Parent to null also raises the parent-dependent notifications.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && Parent != null)
            {
                Parent.PropertyChanged -= Parent_PropertyChanged;
                Parent = null;
            }
        }
    }
}
