/*
 * Drives a recycle-bin dialog: it queries projects, levels and inventory items whose record state
 * marks them as deleted, shows them in three linked lists, and lets the user set them back to
 * Active or erase them for good. Selection flows downward. A single selected project loads its
 * level tree. Any change of the selected levels restarts a 200 ms timer, and when it fires the
 * items under the deepest selected levels are loaded. Selecting items highlights the level of the
 * first one. Each action asks for confirmation, runs its database call on a worker task behind a
 * progress dialog, and then reloads through ReloadData. The shared Loading flag, set during each
 * load, stops IsSelected changes made by a load from rebuilding the level selection midway.
 */
using Caliburn.Micro;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.Views.Global;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Timers;
using CalroNia.Wpf.Collections;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CalroNia.Wpf.Extensions;
using NaturalSort.Extension;

namespace iSiMAN5.ViewModels.Global
{
    /// <summary>
    /// Works in one of two modes. If a project is passed to the constructor, the dialog is fixed to
    /// it and the project list is never loaded. Otherwise the user picks from all projects that
    /// hold deleted records. Several members resolve the current project as Project first, then the
    /// single selected project.
    /// </summary>
    public class BinViewModel : DialogViewModelBase, IViewAware
    {
        #region Fields

        /// <summary>
        /// Culture-aware comparer with natural ordering of embedded numbers, so that "Level 2"
        /// sorts before "Level 10"; it sorts both the project list and the level tree.
        /// </summary>
        private static readonly IComparer<string> _comparer = StringComparer.CurrentCulture.WithNaturalSort();
        /// <summary>
        /// Debounces level selection. AutoReset is off, so it fires once, 200 ms after the last
        /// Stop/Start pair. Its Elapsed event is raised on a thread-pool thread.
        /// </summary>
        private readonly Timer _levelSelectionTimer = new Timer(200) { AutoReset = false };

        protected BinView _view;

        /// <summary>
        /// The one level currently marked as highlighted, kept so its flag can be cleared before
        /// another level gets it.
        /// </summary>
        private LevelDto _highlightedLevel;
        /// <summary>
        /// Guids of the levels selected before a reload, captured by LoadLevels so the same levels
        /// can be reselected in the rebuilt tree. It is set to null after a non-null project has
        /// been loaded.
        /// </summary>
        private List<Guid> _lastSelectedLevels;
        /// <summary>
        /// Only ever set to true, and only after a successful restore, so after the dialog closes
        /// it tells whether any record came back.
        /// </summary>
        private bool _restoreDone;
        private ProjectDto _project;
        private SortedObservableCollection<ProjectDto> _projects;
        /// <summary>
        /// Selections are held as plain objects; the handlers cast every entry to the DTO type, so
        /// an entry of another type makes Cast throw.
        /// </summary>
        private ObservableCollection<object> _selectedProjects = new ObservableCollection<object>();
        /// <summary>
        /// Count mirrors exist because adding to or removing from a collection raises no property
        /// change of its own. Setting a count notifies the Can* properties that depend on it.
        /// </summary>
        private int _selectedProjectsCount;
        private SortedObservableCollection<LevelDto> _levels;
        private List<LevelDto> _selectedLevels;
        private int _selectedLevelsCount;
        private ObservableCollection<InventoryItemDto> _inventoryItems;
        private int _inventoryItemsCount;
        private ObservableCollection<object> _selectedInventoryItems = new ObservableCollection<object>();
        private int _selectedInventoryItemsCount;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Wires the reactive chain before anything loads. The closing assignment of an empty
        /// SelectedLevels raises the SelectedLevels notification, which restarts the debounce timer
        /// once. The item load that follows finds either no project or no selected level, and sets
        /// InventoryItems to null.
        /// </summary>
        public BinViewModel(IDatabase database, ProjectDto project = null) : base(database)
        {
            LocalizationHelper.Localize(this, "Bin", "Title");
            // Assigned before the handlers below are attached, so this assignment triggers none of
            // them.
            Project = project;

            // Reacts to the view model's own notifications; other property names fall through with
            // no action.
            PropertyChanged += (_, e) =>
            {
                switch (e.PropertyName)
                {
                    case nameof(InventoryItems):
                        // Recounting on replacement keeps the count current, because this class
                        // replaces InventoryItems as a whole instead of editing it. A null
                        // collection counts as zero.
                        InventoryItemsCount = InventoryItems?.Count ?? 0;
                        break;

                    case nameof(SelectedLevels):
                        SelectedLevelsCount = SelectedLevels.Count;
                        // Stop followed by Start restarts the 200 ms interval. For example, five
                        // selection changes 50 ms apart produce a single item load about 200 ms
                        // after the last one.
                        _levelSelectionTimer.Stop();
                        _levelSelectionTimer.Start();
                        break;
                }
            };

            // An async void handler: each collection change starts a level load without waiting
            // for earlier loads to finish. Exactly one selected project loads its tree. Zero or
            // several selected projects clear the tree, because levels belong to a single project.
            SelectedProjects.CollectionChanged += async (_, e) =>
            {
                SelectedProjectsCount = SelectedProjects.Count;

                if (SelectedProjects.Count == 1)
                {
                    await LoadLevels(SelectedProjects.Cast<ProjectDto>().First());
                }
                else
                {
                    // LoadLevels(null) sets Levels to null and, through UpdateSelectedLevelsList,
                    // assigns an empty level selection. Via the timer, that in turn sets the item
                    // list to null when no project is fixed.
                    await LoadLevels(null);
                }
            };

            // Item selection drives the level highlight and the item delete and restore
            // availability.
            SelectedInventoryItems.CollectionChanged += (_, e) =>
            {
                UpdateSelectedInventoryItems();
            };

            // The load reads SelectedLevels when the timer fires, not when the selection changed.
            _levelSelectionTimer.Elapsed += async (_, e) =>
            {
                await LoadInventoryItems();
            };

            SelectedLevels = new List<LevelDto>();
        }

        #endregion Constructors

        #region Properties

        public bool RestoreDone
        {
            get { return _restoreDone; }
            private set
            {
                if (_restoreDone == value)
                {
                    return;
                }

                _restoreDone = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Private setter: it is set by the constructor and replaced in Init by a freshly loaded
        /// DTO for the same project. A change re-evaluates both delete availabilities, which accept
        /// a fixed project in place of a single selected project.
        /// </summary>
        public ProjectDto Project
        {
            get { return _project; }
            private set
            {
                if (Equals(_project, value))
                {
                    return;
                }

                _project = value;
                OnPropertyChanged(nameof(CanLevelDelete));
                OnPropertyChanged(nameof(CanInventoryItemDelete));
                OnPropertyChanged();
            }
        }

        public SortedObservableCollection<ProjectDto> Projects
        {
            get { return _projects; }
            set
            {
                if (Equals(Projects, value))
                {
                    return;
                }

                _projects = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<object> SelectedProjects
        {
            get { return _selectedProjects; }
            set
            {
                if (Equals(SelectedProjects, value))
                {
                    return;
                }

                _selectedProjects = value;
                OnPropertyChanged(nameof(CanProjectDelete));
                OnPropertyChanged(nameof(CanProjectRestore));
                OnPropertyChanged();
            }
        }

        private int SelectedProjectsCount
        {
            get { return _selectedProjectsCount; }
            set
            {
                if (_selectedProjectsCount == value)
                {
                    return;
                }

                _selectedProjectsCount = value;
                // Notifies every Can* property that reads the selected project count. This
                // includes level and item deletion, which need exactly one selected project when
                // none is fixed.
                OnPropertyChanged(nameof(CanProjectDelete));
                OnPropertyChanged(nameof(CanProjectRestore));
                OnPropertyChanged(nameof(CanLevelDelete));
                OnPropertyChanged(nameof(CanInventoryItemDelete));
                OnPropertyChanged();
            }
        }

        public SortedObservableCollection<LevelDto> Levels
        {
            get { return _levels; }
            set
            {
                if (Equals(Levels, value))
                {
                    return;
                }

                _levels = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter compares by reference, which for a List means identity. For that reason
        /// UpdateSelectedLevelsList compares contents before assigning a new list.
        /// </summary>
        public List<LevelDto> SelectedLevels
        {
            get { return _selectedLevels; }
            set
            {
                if (Equals(SelectedLevels, value))
                {
                    return;
                }

                _selectedLevels = value;
                // Notifies the availabilities that read the list contents; the count setter
                // notifies those that read the count.
                OnPropertyChanged(nameof(CanLevelDelete));
                OnPropertyChanged(nameof(CanLevelRestore));
                OnPropertyChanged(nameof(CanInventoryItemRestore));
                OnPropertyChanged();
            }
        }

        private int SelectedLevelsCount
        {
            get { return _selectedLevelsCount; }
            set
            {
                if (_selectedLevelsCount == value)
                {
                    return;
                }

                _selectedLevelsCount = value;
                // Level restore also depends on the count, because its first check is whether any
                // level is selected.
                OnPropertyChanged(nameof(CanLevelDelete));
                OnPropertyChanged(nameof(CanLevelRestore));
                OnPropertyChanged();
            }
        }

        public ObservableCollection<InventoryItemDto> InventoryItems
        {
            get { return _inventoryItems; }
            set
            {
                if (Equals(InventoryItems, value))
                {
                    return;
                }

                _inventoryItems = value;
                OnPropertyChanged();
            }
        }

        public int InventoryItemsCount
        {
            get { return _inventoryItemsCount; }
            set
            {
                if (_inventoryItemsCount == value)
                {
                    return;
                }

                _inventoryItemsCount = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<object> SelectedInventoryItems
        {
            get { return _selectedInventoryItems; }
            set
            {
                if (Equals(SelectedInventoryItems, value))
                {
                    return;
                }

                _selectedInventoryItems = value;
                OnPropertyChanged(nameof(CanInventoryItemRestore));
                OnPropertyChanged();
            }
        }

        private int SelectedInventoryItemsCount
        {
            get { return _selectedInventoryItemsCount; }
            set
            {
                if (_selectedInventoryItemsCount == value)
                {
                    return;
                }

                _selectedInventoryItemsCount = value;
                // Item deletion depends only on this count and the project, so these two
                // notifications cover its whole state.
                OnPropertyChanged(nameof(CanInventoryItemDelete));
                OnPropertyChanged(nameof(CanInventoryItemRestore));
                OnPropertyChanged();
            }
        }

        #endregion Properties

        #region IViewAware implementation

        /// <summary>
        /// Keeps the view only if it is a BinView. Any other object leaves _view null, and
        /// ViewAttached is not raised for it.
        /// </summary>
        public void AttachView(object view, object context = null)
        {
            _view = view as BinView;

            if (_view != null)
            {
                ViewAttached?.Invoke(this, new ViewAttachedEventArgs { Context = context, View = view });
            }
        }

        /// <summary>
        /// Returns the attached view whatever context is passed.
        /// </summary>
        public object GetView(object context = null) => _view;

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        #endregion IViewAware implementation

        #region Projects methods

        /// <summary>
        /// Rechecks its own availability first, so a call while the selection does not qualify does
        /// nothing. Exceptions inside the try are logged and shown in an error dialog instead of
        /// leaving the async void method.
        /// </summary>
        public async void ProjectDelete()
        {
            if (CanProjectDelete)
            {
                try
                {
                    string message;

                    // One project is named in the confirmation text; several are reported by
                    // count. For example, three selected projects produce the count text with "3".
                    if (SelectedProjectsCount == 1)
                    {
                        message = LocalizationHelper.GetLocalized("ProjectPlusName", SelectedProjects.Cast<ProjectDto>().First().Name);
                    }
                    else
                    {
                        message = LocalizationHelper.GetLocalized("ProjectPlusCount", SelectedProjectsCount.ToString());
                    }

                    // Only an explicit Yes proceeds; any other dialog result leaves the data
                    // untouched.
                    if ((await ShowDeleteForeverDialog(message)).Type == DialogResultType.Yes)
                    {
                        ProgressDialogController pd = await ShowProgressDialog(description: LocalizationHelper.GetLocalized("Messages.Processing", true));

                        // The permanent deletion runs on a worker task so the progress dialog
                        // stays responsive. The selected projects are read inside that task and
                        // passed as model objects.
                        await Task.Run(async () =>
                        {
                            await Database.Queries.ProjectDeleteForever(SelectedProjects.Cast<ProjectDto>().Select(x => x.ModelObject).ToList());
                        });

                        // The reload finishes before the progress dialog closes, so the lists
                        // already reflect the deletion when control returns to the user.
                        await ReloadData();

                        pd.CloseDialog();
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    await ShowErrorDialog(e.Message);
                }
            }
        }

        /// <summary>
        /// True only when at least one project is selected and every selected project is itself
        /// Deleted. A project listed only because it contains deleted levels or items cannot be
        /// erased as a whole.
        /// </summary>
        public bool CanProjectDelete
        {
            get
            {
                return SelectedProjectsCount > 0 && SelectedProjects.Cast<ProjectDto>().All(x => x.RecordState == RecordStates.Deleted);
            }
        }

        /// <summary>
        /// Same flow as ProjectDelete, except that it sets the selected projects back to Active and
        /// sets RestoreDone after the reload.
        /// </summary>
        public async void ProjectRestore()
        {
            if (CanProjectRestore)
            {
                try
                {
                    string message;

                    if (SelectedProjectsCount == 1)
                    {
                        message = LocalizationHelper.GetLocalized("ProjectPlusName", SelectedProjects.Cast<ProjectDto>().First().Name);
                    }
                    else
                    {
                        message = LocalizationHelper.GetLocalized("ProjectPlusCount", SelectedProjectsCount.ToString());
                    }

                    if ((await ShowRestoreDialog(message)).Type == DialogResultType.Yes)
                    {
                        ProgressDialogController pd = await ShowProgressDialog(description: LocalizationHelper.GetLocalized("Messages.Processing", true));

                        await Task.Run(async () =>
                        {
                            // A state change is passed only the project guids, while permanent
                            // deletion receives the model objects.
                            await Database.Queries.ProjectChangeState(SelectedProjects.Cast<ProjectDto>().Select(x => x.Guid).ToList(), RecordStates.Active);
                        });

                        await ReloadData();

                        RestoreDone = true;
                        pd.CloseDialog();
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    await ShowErrorDialog(e.Message);
                }
            }
        }

        public bool CanProjectRestore
        {
            get
            {
                return SelectedProjectsCount > 0 && SelectedProjects.Cast<ProjectDto>().All(x => x.RecordState == RecordStates.Deleted);
            }
        }

        #endregion Projects methods

        #region Levels methods

        /// <summary>
        /// Erases the selected levels of the current project, which is the fixed Project or else
        /// the single selected project; CanLevelDelete ensures one of the two exists.
        /// </summary>
        public async void LevelDelete()
        {
            if (CanLevelDelete)
            {
                try
                {
                    string message;

                    if (SelectedLevelsCount == 1)
                    {
                        message = LocalizationHelper.GetLocalized("LevelPlusName", SelectedLevels.First().Name);
                    }
                    else
                    {
                        message = LocalizationHelper.GetLocalized("LevelPlusCount", SelectedLevelsCount.ToString());
                    }

                    if ((await ShowDeleteForeverDialog(message)).Type == DialogResultType.Yes)
                    {
                        ProgressDialogController pd = await ShowProgressDialog(description: LocalizationHelper.GetLocalized("Messages.Processing", true));

                        await Task.Run(async () =>
                        {
                            // The project is resolved inside the task, just before the query that
                            // needs its model object.
                            ProjectDto p = Project ?? SelectedProjects.Cast<ProjectDto>().First();
                            await Database.Queries.LevelDeleteForever(p.ModelObject, SelectedLevels.Select(x => x.Guid).ToList());
                        });

                        await ReloadData();

                        pd.CloseDialog();
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    await ShowErrorDialog(e.Message);
                }
            }
        }

        /// <summary>
        /// Needs a resolvable project and at least one selected level, with every selected level in
        /// Deleted or ParentRemoved state. For example, two selected levels, one Deleted
        /// and one Active, give false.
        /// </summary>
        public bool CanLevelDelete
        {
            get
            {
                if (Project != null || SelectedProjectsCount == 1)
                {
                    if (SelectedLevelsCount > 0)
                    {
                        return SelectedLevels.All(x => x.RecordState == RecordStates.Deleted || x.RecordState == RecordStates.ParentRemoved);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Sets the selected levels back to Active. Unlike deletion, it passes only level guids and
        /// no project.
        /// </summary>
        public async void LevelRestore()
        {
            if (CanLevelRestore)
            {
                try
                {
                    string message;

                    if (SelectedLevelsCount == 1)
                    {
                        message = LocalizationHelper.GetLocalized("LevelPlusName", SelectedLevels.First().Name);
                    }
                    else
                    {
                        message = LocalizationHelper.GetLocalized("LevelPlusCount", SelectedLevelsCount.ToString());
                    }

                    if ((await ShowRestoreDialog(message)).Type == DialogResultType.Yes)
                    {
                        ProgressDialogController pd = await ShowProgressDialog(description: LocalizationHelper.GetLocalized("Messages.Processing", true));

                        await Task.Run(async () =>
                        {
                            await Database.Queries.LevelChangeState(SelectedLevels.Select(x => x.Guid).ToList(), RecordStates.Active);
                        });

                        await ReloadData();

                        RestoreDone = true;
                        pd.CloseDialog();
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    await ShowErrorDialog(e.Message);
                }
            }
        }

        /// <summary>
        /// Stricter than deletion. Each selected level must be exactly Deleted, so
        /// ParentRemoved does not qualify, and its parent, if any, must already be
        /// Active. A branch therefore comes back top-down: a child under a deleted parent is
        /// refused until the parent is restored.
        /// </summary>
        public bool CanLevelRestore
        {
            get
            {
                if (SelectedLevelsCount > 0)
                {
                    return SelectedLevels.All(x => x.RecordState == RecordStates.Deleted && (x.ParentItem == null || x.ParentItem.RecordState == RecordStates.Active));
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion Levels methods

        #region InventoryItems methods

        /// <summary>
        /// Erases the selected items of the current project, using the same project rule as
        /// LevelDelete.
        /// </summary>
        public async void InventoryItemDelete()
        {
            if (CanInventoryItemDelete)
            {
                try
                {
                    string message;

                    if (SelectedInventoryItemsCount == 1)
                    {
                        // If the single entry is not an item DTO, the pattern match falls back to
                        // the count text.
                        if (SelectedInventoryItems.First() is InventoryItemDto item)
                        {
                            message = LocalizationHelper.GetLocalized("InventoryItemPlusNumber", item.Number.ToString());
                        }
                        else
                        {
                            message = LocalizationHelper.GetLocalized("InventoryItemPlusCount", SelectedInventoryItemsCount.ToString());
                        }
                    }
                    else
                    {
                        message = LocalizationHelper.GetLocalized("InventoryItemPlusCount", SelectedInventoryItemsCount.ToString());
                    }

                    if ((await ShowDeleteForeverDialog(message)).Type == DialogResultType.Yes)
                    {
                        ProgressDialogController pd = await ShowProgressDialog(description: LocalizationHelper.GetLocalized("Messages.Processing", true));

                        // The guids are copied on the calling thread before the task starts, so a
                        // later selection change cannot alter which items are erased.
                        List<Guid> guidsToDelete = SelectedInventoryItems.Select(x => ((InventoryItemDto) x).Guid).ToList();

                        await Task.Run(async () =>
                        {
                            ProjectDto p = Project ?? SelectedProjects.Cast<ProjectDto>().First();
                            await Database.Queries.InventoryItemDeleteForever(p.ModelObject, guidsToDelete);
                        });

                        await ReloadData();

                        pd.CloseDialog();
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    await ShowErrorDialog(e.Message);
                }
            }
        }

        /// <summary>
        /// Checks no level or item state: any selected item in a resolvable project can be erased.
        /// LoadInventoryItems only lists items in one of the three deleted states.
        /// </summary>
        public bool CanInventoryItemDelete => (Project != null || SelectedProjectsCount == 1) && SelectedInventoryItemsCount > 0;

        /// <summary>
        /// Sets the selected items back to Active; the list named guidsToDelete holds the guids to
        /// restore.
        /// </summary>
        public async void InventoryItemRestore()
        {
            if (CanInventoryItemRestore)
            {
                try
                {
                    string message;

                    if (SelectedInventoryItemsCount == 1)
                    {
                        if (SelectedInventoryItems.First() is InventoryItemDto item)
                        {
                            message = LocalizationHelper.GetLocalized("InventoryItemPlusNumber", item.Number.ToString());
                        }
                        else
                        {
                            message = LocalizationHelper.GetLocalized("InventoryItemPlusCount", SelectedInventoryItemsCount.ToString());
                        }
                    }
                    else
                    {
                        message = LocalizationHelper.GetLocalized("InventoryItemPlusCount", SelectedInventoryItemsCount.ToString());
                    }

                    if ((await ShowRestoreDialog(message)).Type == DialogResultType.Yes)
                    {
                        ProgressDialogController pd = await ShowProgressDialog(description: LocalizationHelper.GetLocalized("Messages.Processing", true));

                        List<Guid> guidsToDelete = SelectedInventoryItems.Select(x => ((InventoryItemDto) x).Guid).ToList();

                        await Task.Run(async () =>
                        {
                            await Database.Queries.InventoryItemChangeState(guidsToDelete, RecordStates.Active);
                        });

                        await ReloadData();

                        RestoreDone = true;
                        pd.CloseDialog();
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    await ShowErrorDialog(e.Message);
                }
            }
        }

        /// <summary>
        /// Each selected item must sit on one of the selected levels or their descendants, that
        /// level must be Active, and the item must be Deleted or ParentRemoved. For example, an item whose level is itself
        /// Deleted gives false, so its level has to be restored first.
        /// </summary>
        public bool CanInventoryItemRestore
        {
            get
            {
                if (SelectedInventoryItemsCount > 0)
                {
                    // Flattens the selected levels together with their ChildItems, so items on
                    // descendant levels of a selected parent are matched too.
                    List<LevelDto> levels = SelectedLevels.FlattenPreOrder(x => x.ChildItems).ToList();

                    if (levels.Count > 0)
                    {
                        foreach (InventoryItemDto item in SelectedInventoryItems.Cast<InventoryItemDto>())
                        {
                            LevelDto level = levels.FirstOrDefault(x => x.Guid == item.LevelGuid);

                            // Because && binds tighter than ||, the last clause reads as "the item
                            // is neither Deleted nor ParentRemoved". A single failing
                            // item rejects the whole selection.
                            if (level == null ||
                                level.RecordState != RecordStates.Active ||
                                item.RecordState != RecordStates.Deleted && item.RecordState != RecordStates.ParentRemoved)
                            {
                                return false;
                            }
                        }

                        return true;
                    }
                }

                return false;
            }
        }

        #endregion InventoryItems methods

        #region Other methods

        /// <summary>
        /// Attached to every level DTO built by LoadLevels. It is ignored while Loading is set, so
        /// the many IsSelected changes made during a load do not rebuild the selection one level at
        /// a time. LoadLevels rebuilds the selection once at its end instead.
        /// </summary>
        private void LevelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Loading)
            {
                return;
            }

            if (e.PropertyName == nameof(LevelDto.IsSelected))
            {
                UpdateSelectedLevelsList();
            }
        }

        /// <summary>
        /// Also disposes the item grid of the attached view, only on explicit disposal and only
        /// when a view was attached.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (_view != null)
                {
                    _view.InventoryItemsGrid.Dispose();
                }
            }
        }

        #endregion Other methods

        #region Public methods

        /// <summary>
        /// Entry point after construction. Without a fixed project it loads the project list. With
        /// one, it reloads that project with the record-state filter disabled, as every query here
        /// that must see deleted rows does, and then loads its levels.
        /// </summary>
        public async void Init()
        {
            if (Project == null)
            {
                await LoadProjects();
            }
            else
            {
                using (IRepository repo = Database.GetRepository())
                {
                    repo.Context.RecordStateFilterEnabled = false;

                    // Loads the plant species and the project's level settings along with the
                    // project in one query.
                    Data.Models.Project project = await repo.GetQueryable<Data.Models.Project>()
                        .Where(x => x.Guid == Project.Guid)
                        .Include(x => x.PlantSpecies)
                        .Include(x => x.ProjectSettings.LevelSettings)
                        .FirstOrDefaultAsync();

                    Project = ProjectDto.Create(project);
                }

                // Passes the freshly created DTO, not the one given to the constructor.
                await LoadLevels(Project);
            }
        }

        /// <summary>
        /// Keeps at most one level highlighted. Null clears the current highlight, and the already
        /// highlighted guid is a no-op. Any other guid clears the old highlight and searches the
        /// whole tree for the new level. An unknown guid, or no tree, leaves nothing highlighted.
        /// </summary>
        public void HighlightLevel(Guid? levelGuid)
        {
            if (levelGuid == null)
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
                if (_highlightedLevel.Guid == levelGuid.Value)
                {
                    return;
                }

                _highlightedLevel.IsHighlighted = false;
                _highlightedLevel = null;
            }

            LevelDto level = Levels?.FlattenPreOrder(x => x.ChildItems).Where(x => x.Guid == levelGuid.Value).FirstOrDefault();

            if (level != null)
            {
                level.IsHighlighted = true;
                _highlightedLevel = level;
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Rebuilds the project list and then reselects, by guid, the projects that were selected
        /// before. The reload creates new DTO instances, so the old objects cannot be matched
        /// directly.
        /// </summary>
        private async Task LoadProjects()
        {
            Loading = true;

            // Captured before the reload, because the old DTOs are replaced.
            List<Guid> selectedProjects = SelectedProjects.Cast<ProjectDto>().Select(x => x.Guid).ToList();
            IEnumerable<ProjectDto> projects = null;

            await Task.Run(async () =>
            {
                using (IRepository repo = Database.GetRepository())
                {
                    repo.Context.RecordStateFilterEnabled = false;

                    // Projects owning a deleted level, found through the project settings guid of
                    // the level settings; LoadLevels also compares that guid with the project
                    // guid.
                    IQueryable<Guid> levelsQuery = repo.GetQueryable<Data.Models.Level>()
                                                       .Where(x => x.RecordState == RecordStates.Deleted || x.RecordState == RecordStates.ParentRemoved)
                                                       .Select(x => x.LevelSettings.ProjectSettingsGuid);

                    // Union of the projects holding deleted items with those holding deleted
                    // levels.
                    IQueryable<Guid> projectGuidsQuery = repo.GetQueryable<Data.Models.InventoryItem>()
                                                             .Where(x => x.RecordState == RecordStates.Deleted || x.RecordState == RecordStates.ParentRemoved)
                                                             .Select(x => x.ProjectGuid)
                                                             .Union(levelsQuery);

                    // A project is listed when it is Deleted itself or contains any deleted level
                    // or item. The sub-queries are left as IQueryable, so Entity Framework
                    // composes them into this one query.
                    List<Data.Models.Project> projectEntities = await repo.GetQueryable<Data.Models.Project>()
                                                              .Where(x => x.RecordState == RecordStates.Deleted || projectGuidsQuery.Contains(x.Guid))
                                                              .Include(x => x.PlantSpecies)
                                                              .Include(x => x.ProjectSettings.LevelSettings)
                                                              .ToListAsync();

                    // A deferred sequence, enumerated when the sorted collection below is built.
                    projects = projectEntities.Select(x => ProjectDto.Create(x));
                }
            });

            // Sorted by name in natural order, so "Plot 9" comes before "Plot 10".
            Projects = new SortedObservableCollection<ProjectDto>(projects, Comparer<ProjectDto>.Create((x, y) => _comparer.Compare(x.Name, y.Name)));

            foreach (Guid item in selectedProjects)
            {
                ProjectDto project = Projects.FirstOrDefault(x => x.Guid == item);

                if (project != null)
                {
                    // Each Add raises CollectionChanged, whose handler loads levels. For example,
                    // reselecting two projects first loads the levels of the first, then clears
                    // them when the count reaches two.
                    SelectedProjects.Add(project);
                }
            }

            Loading = false;
        }

        /// <summary>
        /// Builds the level tree of one project, keeping only the branches that lead to deleted
        /// levels or to live levels holding deleted items. It reselects the previous levels where
        /// they still exist, otherwise the first top level, and expands the path to each selected
        /// level. A null project clears the tree.
        /// </summary>
        private async Task LoadLevels(ProjectDto project)
        {
            Loading = true;

            // An empty selection keeps whatever guids were captured earlier. For example,
            // switching from one project to several captures guids without using them, and
            // switching back to one project then reapplies that earlier selection.
            if (SelectedLevels.Count > 0)
            {
                _lastSelectedLevels = SelectedLevels.Select(x => x.Guid).ToList();
            }

            List<LevelDto> toSelect = new List<LevelDto>();

            if (project != null)
            {
                List<LevelDto> topLevels = new List<LevelDto>();

                await Task.Run(async () =>
                {
                    using (IRepository repo = Database.GetRepository())
                    {
                        repo.Context.RecordStateFilterEnabled = false;

                        // Live levels of this project that hold deleted items. They are shown so
                        // their items can be reached.
                        var levelsToShow = await repo.GetQueryable<Data.Models.InventoryItem>()
                            .Where(x => x.ProjectGuid == project.Guid && x.Level.RecordState == RecordStates.Active && (x.RecordState == RecordStates.Deleted || x.RecordState == RecordStates.ParentRemoved))
                            .Select(x => x.LevelGuid)
                            .Distinct()
                            .ToListAsync();

                        // All levels of the project, deepest first, so the loop below visits each
                        // child before its parent.
                        var levels = await repo.GetQueryable<Data.Models.Level>()
                            .Where(x => x.LevelSettings.ProjectSettingsGuid == project.Guid)
                            .Include(x => x.LevelSettings)
                            .OrderByDescending(x => x.LevelSettings.Depth)
                            .ToListAsync();

                        // Because the walk goes deepest first, a parent added by its child is
                        // examined later in the same pass and adds its own parent in turn, so
                        // whole ancestor chains end up in the set. For example, item level L3 adds
                        // its parent L2; when L2 comes up, it is in the set and adds L1.
                        foreach (Data.Models.Level item in levels)
                        {
                            if (item.RecordState == RecordStates.Deleted || item.RecordState == RecordStates.ParentRemoved || levelsToShow.Contains(item.Guid))
                            {
                                if (!levelsToShow.Contains(item.Guid))
                                {
                                    levelsToShow.Add(item.Guid);
                                }

                                if (item.ParentGuid != null)
                                {
                                    if (!levelsToShow.Contains(item.ParentGuid.Value))
                                    {
                                        levelsToShow.Add(item.ParentGuid.Value);
                                    }
                                }
                            }
                        }

                        Dictionary<Guid, LevelDto> dic = new Dictionary<Guid, LevelDto>();

                        // Reversed to shallowest first, so every parent DTO is in the dictionary
                        // before its children are attached.
                        levels.Reverse();

                        foreach (Data.Models.Level item in levels)
                        {
                            if (levelsToShow.Contains(item.Guid))
                            {
                                LevelDto dto = LevelDto.Create(item);

                                // The WPF weak-event manager holds the handler without keeping the
                                // DTO alive. An empty property name subscribes to all property
                                // changes.
                                PropertyChangedEventManager.AddHandler(dto, LevelPropertyChanged, string.Empty);

                                if (item.ParentLevel == null)
                                {
                                    topLevels.Add(dto);
                                }
                                else
                                {
                                    // A shown child always has a shown parent, because the first
                                    // pass added every ancestor; the indexer throws for a parent
                                    // that is not in the dictionary.
                                    dic[item.ParentLevel.Guid].AddChild(dto);
                                }

                                dic.Add(dto.Guid, dto);

                                // When no guids were captured, the null-conditional yields false
                                // and the level is not reselected.
                                if (_lastSelectedLevels?.Contains(dto.Guid) ?? false)
                                {
                                    toSelect.Add(dto);
                                }
                            }
                        }
                    }
                });

                // Only top levels go into the collection; children hang from them through
                // AddChild.
                Levels = new SortedObservableCollection<LevelDto>(topLevels, Comparer<LevelDto>.Create((x, y) => _comparer.Compare(x.Name, y.Name)));

                // When none of the previously selected levels survives, the first top level in
                // sorted order is selected.
                if (toSelect.Count == 0)
                {
                    if (Levels.Count > 0)
                    {
                        toSelect.Add(Levels.First());
                    }
                }

                toSelect.ForEach(x =>
                {
                    // Expanding every ancestor makes the selected level visible. These IsSelected
                    // changes are ignored by LevelPropertyChanged because Loading is still true.
                    x.PathToRoot().ForEach(y => y.IsExpanded = true);
                    x.IsSelected = true;
                });

                // Consumed, so the next load captures the selection afresh.
                _lastSelectedLevels = null;
            }
            else
            {
                Levels = null;
            }

            // Loading is cleared first so the single rebuild below counts. If it changes the
            // selection, it restarts the timer that loads the items.
            Loading = false;

            UpdateSelectedLevelsList();
        }

        /// <summary>
        /// Loads the deleted items under the selected levels, but only from levels at the project's
        /// maximum depth: each selected level is flattened with its descendants and filtered by
        /// depth. For example, with a maximum depth of 3, selecting a depth-1 level shows the items
        /// of all its depth-3 descendants, while a depth-2 level without depth-3 children shows
        /// none.
        /// </summary>
        private async Task LoadInventoryItems()
        {
            // Same project rule as the delete actions, except that it yields null instead of
            // failing when none or several projects are selected.
            ProjectDto project = Project ?? (SelectedProjects.Count == 1 ? SelectedProjects.Cast<ProjectDto>().First() : null);

            if (project == null)
            {
                InventoryItems = null;

                return;
            }

            Loading = true;

            List<LevelDto> selectedLevels = SelectedLevels.ToList();
            int maxDepth = project.GetMaxLevelDepth();

            // A deferred query. It is enumerated by Count() and again when Entity Framework turns
            // Contains into the item filter.
            IEnumerable<Guid> levelsToDisplay = selectedLevels.FlattenPreOrder(x => x.ChildItems)
                                                              .Where(x => x.Depth == maxDepth)
                                                              .Select(x => x.Guid);

            if (levelsToDisplay.Count() > 0)
            {
                List<InventoryItemDto> inventoryItems = null;

                await Task.Run(async () =>
                {
                    // Only the guids of the filtered items are handed on;
                    // GetInventoryItemTableData returns the table data for them.
                    IQueryable<Data.Models.InventoryItem> qu = Repository.GetQueryable<Data.Models.InventoryItem>()
                                                             .Where(x => levelsToDisplay.Contains(x.LevelGuid) && (x.RecordState == RecordStates.Deleted || x.RecordState == RecordStates.ParentRemoved));

                    // Every column is forced into the result with IsAlwaysInResult; removing one
                    // of them breaks the conversion of the table below.
                    List<TableColumn> tc = new List<TableColumn>
                    {
                        /* Properties mandatory for CreateTableData() */
                        new TableColumn(nameof(InventoryItemDto.Guid), TableColumn.Tables.InventoryItem, false) {  IsAlwaysInResult = true },
                        new TableColumn(nameof(InventoryItemDto.RecordState), TableColumn.Tables.InventoryItem, false) {  IsAlwaysInResult = true },
                        new TableColumn(nameof(InventoryItemDto.LevelGuid), TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true },

                        /* Properties mandatory for InventoryItemDto.FromDataTable() */
                        new TableColumn(nameof(InventoryItemDto.Number), TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true },
                        new TableColumn(nameof(InventoryItemDto.Tag), TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true },
                        new TableColumn(nameof(InventoryItemDto.Type), TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true },
                        new TableColumn(nameof(Data.Models.Tree.PlantSpeciesGuid), TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true },
                        new TableColumn(nameof(InventoryItemDto.TotalResult), TableColumn.Tables.InventoryItem, false) { IsAlwaysInResult = true }
                    };

                    // The data set is disposed as soon as the DTOs have been built from its first
                    // table.
                    using (DataSet ds = await Database.Queries.GetInventoryItemTableData(
                        inventoryItemQuery: qu.Select(x => x.Guid), workQuery: null, queryFilter: null,
                        columns: tc.Select(x => x.GetQueryOptions()).ToList(), recordStateFilterEnabled: false))
                    {
                        inventoryItems = InventoryItemDto.FromDataTable(ds.Tables[0], project);
                    }
                });

                // Replacing the collection raises the InventoryItems notification, whose handler
                // updates the count.
                InventoryItems = inventoryItems.ToObservableCollection();
            }
            else
            {
                InventoryItems = null;
            }

            Loading = false;
        }

        /// <summary>
        /// Setting the count re-evaluates item deletion and restore. The level of the first
        /// selected item is highlighted. The highlight is cleared when the selection is empty or
        /// its first entry is not an item DTO.
        /// </summary>
        private void UpdateSelectedInventoryItems()
        {
            SelectedInventoryItemsCount = SelectedInventoryItems?.Count ?? 0;

            if (SelectedInventoryItemsCount > 0)
            {
                if (SelectedInventoryItems[0] is InventoryItemDto item)
                {
                    HighlightLevel(item.LevelGuid);
                    return;
                }
            }

            HighlightLevel(null);
        }

        /// <summary>
        /// Reloads after an action. Without a fixed project, the project list is reloaded and the
        /// levels follow through the reselection of projects. With a fixed project, only its levels
        /// are reloaded.
        /// </summary>
        private async Task ReloadData()
        {
            if (Project == null)
            {
                await LoadProjects();
            }
            else
            {
                await LoadLevels(Project);
            }
        }

        /// <summary>
        /// Derives SelectedLevels from the IsSelected flags across the whole tree, in pre-order,
        /// and assigns only when the contents differ, because each assignment notifies and restarts
        /// the item timer. A null tree always assigns a new empty list, since the setter compares
        /// by reference.
        /// </summary>
        private void UpdateSelectedLevelsList()
        {
            if (Levels == null)
            {
                SelectedLevels = new List<LevelDto>();
            }
            else
            {
                List<LevelDto> newSelection = Levels.FlattenPreOrder(x => x.ChildItems).Where(y => y.IsSelected).ToList();

                if (!SelectedLevels.ContentEquals(newSelection))
                {
                    SelectedLevels = newSelection;
                }
            }
        }

        #endregion Private methods
    }
}
