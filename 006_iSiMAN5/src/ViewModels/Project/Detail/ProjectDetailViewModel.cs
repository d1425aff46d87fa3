/*
 * Drives the main screen of one open project. Init loads the full project and creates four child
 * view models (level tree, attachment preview, item list, item detail), each constructed with this
 * instance. The state they share is kept here: the checked leaf levels to display, the selected
 * item Guids, the filter setup, and a flag that holds back item loading while the screen is being
 * repositioned. Navigation methods follow a fixed order: raise that flag, change the filter, level
 * or selection, switch the detail view, clear the flag, then reload items. Bulk edits show a
 * dialog, run the database work in a background task under a progress dialog, and return true so
 * the caller can refresh.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using iSiMAN5.App;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Icons;
using iSiMAN5.App.Controls.Menu;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Queries;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global;
using iSiMAN5.ViewModels.Global.Charts;
using iSiMAN5.ViewModels.Global.Dialogs;
using iSiMAN5.ViewModels.Global.EcoMonitor;
using iSiMAN5.ViewModels.Global.ExportImport;
using iSiMAN5.ViewModels.Global.Queries;
using iSiMAN5.ViewModels.Global.WorkOrders;
using iSiMAN5.ViewModels.InventoryItem;
using iSiMAN5.ViewModels.InventoryItem.Create;
using iSiMAN5.ViewModels.InventoryItem.Detail;
using iSiMAN5.ViewModels.InventoryItem.Detail.Map;
using iSiMAN5.ViewModels.InventoryItem.Detail.Multimedia;
using iSiMAN5.ViewModels.Level;
using iSiMAN5.ViewModels.Project.Edit;
using MahApps.Metro.IconPacks;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.Project.Detail
{
    public class ProjectDetailViewModel : MainWindowContentViewModelBase
    {
        private readonly MenuItem _menuItemSettings;
        private readonly MenuItem _menuItemExport;
        private readonly MenuItem _menuItemImportAttachments;
        private readonly MenuItem _menuItemPrint;
        private readonly MenuItem _menuItemBin;
        private readonly MenuItem _menuItemLookuptableManager;
        private readonly MenuItem _menuItemWorkOrderManager;
        private readonly MenuItem _menuItemQueryManager;
        private readonly MenuItem _menuItemChartManager;
        /// <summary>
        /// Stays null when the eco monitor setting is off at construction, because it is only
        /// created inside that check.
        /// </summary>
        private readonly MenuItem _menuItemEcoMonitor;
        private ProjectDto _project;
        private LevelListViewModel _levelsControl;
        private MultimediaPreviewViewModel _multimediaPreviewControl;
        private InventoryItemListViewModel _inventoryItemListControl;
        private InventoryItemDetailViewModel _inventoryItemDetailControl;
        /// <summary>
        /// Starts as an empty list so ShowLevel and ShowMap can call Clear on it directly. Other
        /// methods replace it with a new one-element list, which raises PropertyChanged. Clear
        /// changes the list in place and raises nothing.
        /// </summary>
        private List<Guid> _selectedInventoryItems = new List<Guid>();
        /// <summary>
        /// Only assigned by LevelsControl_PropertyChanged, and only with checked levels at the
        /// project's deepest level depth. Export, print, import, eco monitor and chart dialogs
        /// receive these Guids as their level scope.
        /// </summary>
        private List<LevelDto> _levelsToDisplay = new List<LevelDto>();
        /// <summary>
        /// Raised while a navigation method is changing level, filter or selection, and lowered
        /// just before the explicit reload. Every path that can throw lowers it again in a catch or
        /// finally before rethrowing.
        /// </summary>
        private bool _inventoryItemLoadingSuspended;
        private bool _initialized;
        private bool _autoInspectionDate;
        /// <summary>
        /// Holds the number of the item last created by New, so the next New can continue from it
        /// without a query. It is cleared when the checked levels change and before a Copy.
        /// </summary>
        private int? _lastCreatedNumber;
        private string _lastCreatedTag;

        /// <summary>
        /// A single get-only instance, so the filter dialog and every child see the same object.
        /// Navigation methods call SetDefaults on it before showing an item, work or map, so the
        /// target is not hidden by an earlier filter.
        /// </summary>
        public Filter FilterSetup { get; } = new Filter();

        protected override bool CheckMultimediaPath => true;

        /// <summary>
        /// Only builds the menu. No data is loaded and all four child controls stay null until Init
        /// runs, so Init must be awaited before any other member is used. Project and Title come
        /// from the passed DTO until LoadProject replaces them with the fully loaded one.
        /// </summary>
        public ProjectDetailViewModel(Data.Databases.IDatabase database, ProjectDto project) : base(database)
        {
            Project = project;
            Title = Project.Name;

            _menuItemSettings = new MenuItem
            {
                Icon = new PackIconOcticons { Kind = PackIconOcticonsKind.Settings },
                Action = () => ProjectSettings(),
            }.Localize("ProjectSettings", nameof(MenuItem.Title));
            MenuItems.Add(_menuItemSettings);

            _menuItemPrint = new MenuItem
            {
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Printer },
                Action = () => Print(),
            }.Localize("Print", nameof(MenuItem.Title));
            MenuItems.Add(_menuItemPrint);

            _menuItemExport = new MenuItem
            {
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Export },
                Action = () => Export(),
            }.Localize("Export", nameof(MenuItem.Title));
            MenuItems.Add(_menuItemExport);

            _menuItemImportAttachments = new MenuItem
            {
                Icon = new PackIconUnicons { Kind = PackIconUniconsKind.AttachmentAlt },
                Action = () => ImportAttachments(),
            }.Localize("ImportAttachments", nameof(MenuItem.Title));
            MenuItems.Add(_menuItemImportAttachments);

            _menuItemQueryManager = new MenuItem
            {
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.FileQuestion },
                Action = () => QueryManager(),
            }.Localize("Queries", nameof(MenuItem.Title));
            MenuItems.Add(_menuItemQueryManager);

            _menuItemChartManager = new MenuItem
            {
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.ChartSankeyVariant },
                Action = () => ChartManager(),
            }.Localize("Charts", nameof(MenuItem.Title));
            MenuItems.Add(_menuItemChartManager);

            _menuItemWorkOrderManager = new MenuItem
            {
                Icon = new ISiIcon { Kind = ISiIconKind.WorkerClipboard },
                Action = () => WorkOrderManager(),
            }.Localize("WorkOrderManager", nameof(MenuItem.Title));
            MenuItems.Add(_menuItemWorkOrderManager);

            _menuItemLookuptableManager = new MenuItem
            {
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.DatabaseEdit },
                Action = () => LookuptableManager(),
            }.Localize("LookuptableManager", nameof(MenuItem.Title));
            MenuItems.Add(_menuItemLookuptableManager);

            // The setting is read once, here. Changing it later does not add or remove this menu
            // item for an open project.
            if (iSiMAN5.App.Program.Settings.EcoMonitorEnabled)
            {
                _menuItemEcoMonitor = new MenuItem
                {
                    Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Leaf },
                    Action = () => EcoMonitor(),
                }.Localize("EcoMonitor", nameof(MenuItem.Title));
                MenuItems.Add(_menuItemEcoMonitor);
            }

            _menuItemBin = new MenuItem
            {
                Icon = new PackIconOcticons { Kind = PackIconOcticonsKind.Trashcan },
                Action = () => OpenBin(),
            }.Localize("Bin", nameof(MenuItem.Title));
            MenuItems.Add(_menuItemBin);
        }

        /// <summary>
        /// The private setter is used by the constructor and by LoadProject. Init and Reload
        /// replace the value with a fully loaded DTO, including its settings.
        /// </summary>
        public ProjectDto Project
        {
            get => _project;
            private set
            {
                if (Equals(_project, value))
                    return;
                _project = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Created in Init and set to null in Dispose. The change notification lets a bound view
        /// pick up the new instance.
        /// </summary>
        public LevelListViewModel LevelsControl
        {
            get => _levelsControl;
            private set
            {
                if (Equals(_levelsControl, value))
                    return;
                _levelsControl = value;
                OnPropertyChanged();
            }
        }

        public MultimediaPreviewViewModel MultimediaPreviewControl
        {
            get => _multimediaPreviewControl;
            private set
            {
                if (Equals(_multimediaPreviewControl, value))
                    return;
                _multimediaPreviewControl = value;
                OnPropertyChanged();
            }
        }

        public InventoryItemListViewModel InventoryItemListControl
        {
            get => _inventoryItemListControl;
            private set
            {
                if (Equals(_inventoryItemListControl, value))
                    return;
                _inventoryItemListControl = value;
                OnPropertyChanged();
            }
        }

        public InventoryItemDetailViewModel InventoryItemDetailControl
        {
            get => _inventoryItemDetailControl;
            private set
            {
                if (Equals(_inventoryItemDetailControl, value))
                    return;
                _inventoryItemDetailControl = value;
                OnPropertyChanged();
            }
        }

        public override string StatusBarInfo => Database.Description;

        public override bool IsMenuVisible => true;

        /// <summary>
        /// Equals on two lists compares references. Assigning a new list with the same Guids
        /// therefore still raises PropertyChanged, which the navigation methods use to re-announce
        /// a selection.
        /// </summary>
        public List<Guid> SelectedInventoryItems
        {
            get => _selectedInventoryItems;
            set
            {
                if (Equals(SelectedInventoryItems, value))
                    return;
                _selectedInventoryItems = value;
                OnPropertyChanged();
            }
        }

        public List<LevelDto> LevelsToDisplay
        {
            get => _levelsToDisplay;
            set
            {
                if (Equals(LevelsToDisplay, value))
                    return;
                _levelsToDisplay = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter is private. Only the navigation methods in this class raise and lower this
        /// flag.
        /// </summary>
        public bool InventoryItemLoadingSuspended
        {
            get => _inventoryItemLoadingSuspended;
            private set
            {
                if (_inventoryItemLoadingSuspended == value)
                    return;
                _inventoryItemLoadingSuspended = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set after the try block, so it becomes true even when loading failed and an error dialog
        /// was shown.
        /// </summary>
        public bool Initialized
        {
            get => _initialized;
            private set
            {
                if (_initialized == value)
                    return;
                _initialized = value;
                OnPropertyChanged();
            }
        }

        public bool AutoInspectionDate
        {
            get => _autoInspectionDate;
            set
            {
                if (_autoInspectionDate == value)
                    return;
                _autoInspectionDate = value;
                OnPropertyChanged();
            }
        }

        internal int? LastCreatedNumber
        {
            get => _lastCreatedNumber;
            set
            {
                if (Equals(LastCreatedNumber, value))
                    return;
                _lastCreatedNumber = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The string.Equals check treats two nulls as equal, so clearing an already-empty tag
        /// raises no notification.
        /// </summary>
        internal string LastCreatedTag
        {
            get => _lastCreatedTag;
            set
            {
                if (string.Equals(_lastCreatedTag, value))
                    return;
                _lastCreatedTag = value;
                OnPropertyChanged();
            }
        }

        public event EventHandler Escape;

        /// <summary>
        /// Raised with a null sender, so handlers cannot use the sender to tell where the escape
        /// came from.
        /// </summary>
        public void OnEscape()
        {
            Escape?.Invoke(null, new EventArgs());
        }

        /// <summary>
        /// Any exception is caught, logged and shown as an error dialog instead of propagating, so
        /// callers cannot tell from the returned task whether the project loaded.
        /// </summary>
        public async Task Init()
        {
            ProgressDialogController pd = null;
            try
            {
                pd = await ShowProgressDialog(null, "Messages.OpeningProject".GetLocalized()).ConfigureAwait(true);

                // Inside Task.Run there is no UI synchronization context, so the
                // ConfigureAwait(true) calls in this lambda continue on pool threads. The children
                // are created and refreshed off the UI thread.
                await Task.Run(async () =>
                {
                    // Loads first, so Project already holds the full DTO before any child control
                    // exists.
                    await LoadProject(Project.Guid).ConfigureAwait(true);

                    LevelsControl = new LevelListViewModel(this, Database);
                    // Subscribes before the refresh and the first-leaf selection, so any
                    // CheckedLevels change they raise already updates LevelsToDisplay.
                    LevelsControl.PropertyChanged += LevelsControl_PropertyChanged;

                    MultimediaPreviewControl = new MultimediaPreviewViewModel(this, Database);
                    InventoryItemListControl = new InventoryItemListViewModel(this, Database) { SkipAutoselection = true };
                    InventoryItemDetailControl = new InventoryItemDetailViewModel(this, Database);

                    await LevelsControl.Refresh().ConfigureAwait(true);
                    await LevelsControl.SelectFirstLeaf().ConfigureAwait(true);
                }).ConfigureAwait(true);

                // Closed here only on success. The catch closes it again with a null check,
                // because ShowProgressDialog itself may throw before pd is assigned.
                pd.CloseDialog();
            }
            catch (Exception e)
            {
                pd?.CloseDialog();
                Log.Error(e);
                await ShowErrorDialog(e.Message).ConfigureAwait(true);
            }

            Initialized = true;
        }

        /// <summary>
        /// The base class is disposed first, then the children. The level tree is unsubscribed
        /// before it is disposed, so its final notifications no longer reach the handler. Setting
        /// each property to null also raises PropertyChanged for bound views.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (LevelsControl != null)
                {
                    LevelsControl.PropertyChanged -= LevelsControl_PropertyChanged;
                    LevelsControl.Dispose();
                    LevelsControl = null;
                }

                MultimediaPreviewControl?.Dispose();
                MultimediaPreviewControl = null;
                InventoryItemDetailControl?.Dispose();
                InventoryItemDetailControl = null;
                InventoryItemListControl?.Dispose();
                InventoryItemListControl = null;
            }
        }

        /// <summary>
        /// Re-reads the project after settings or lookup table changes. The repository is reset,
        /// then the project is loaded and the detail view refreshed in the background. The level
        /// tree is refreshed after the task completes, back on the awaiting context. Errors are
        /// logged and shown rather than rethrown.
        /// </summary>
        public async Task Reload()
        {
            ProgressDialogController pd = null;
            try
            {
                pd = await ShowProgressDialog(null, "Messages.ReloadingProject".GetLocalized()).ConfigureAwait(true);

                await Task.Run(async () =>
                {
                    ResetRepository();
                    await LoadProject(Project.Guid).ConfigureAwait(true);

                    InventoryItemDetailControl.Refresh();
                }).ConfigureAwait(true);

                await LevelsControl.Refresh().ConfigureAwait(true);

                pd.CloseDialog();
            }
            catch (Exception e)
            {
                pd?.CloseDialog();
                Log.Error(e);
                await ShowErrorDialog(e.Message).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Refreshes only the control that is visible. The list refreshes when it is visible;
        /// otherwise the detail control reloads its data.
        /// </summary>
        public async Task ReloadInventoryItems()
        {
            if (InventoryItemListControl.IsVisible)
            {
                await InventoryItemListControl.Refresh().ConfigureAwait(true);
            }
            else
            {
                await InventoryItemDetailControl.RefreshData().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Runs as a menu action. On Ok it reloads this project, then refreshes the project list
        /// on the Home tab if that tab exists and is showing the list, so the renamed or edited
        /// project appears there as well.
        /// </summary>
        public async void ProjectSettings()
        {
            var vm = new ProjectEditViewModel(Database, Project);
            var result = await MainWindow.ShowDialog(vm).ConfigureAwait(true);
            if (result.Type == DialogResultType.Ok)
            {
                await Reload().ConfigureAwait(true);
                if (MainWindow.FindTab(x => x is HomeViewModel).FirstOrDefault() is HomeViewModel homeVm &&
                    homeVm.MainControl is ProjectListViewModel projectsVm)
                {
                    await projectsVm.Refresh().ConfigureAwait(true);
                }
            }

        }

        /// <summary>
        /// Example: if LastCreatedNumber is 12, returns 13 without any query, whichever level is
        /// passed. Otherwise it takes the highest Number among items of that level, so numbers 1, 4
        /// and 7 give 8. When the maximum comes back null, numbering starts at 1.
        /// </summary>
        public async Task<int> GetNextNumber(LevelDto level)
        {
            if (LastCreatedNumber != null)
            {
                return LastCreatedNumber.Value + 1;
            }

            int? last = await Repository.GetQueryable<Data.Models.InventoryItem>().
                Where(x => x.LevelGuid == level.Guid).
                MaxAsync(x => x.Number).ConfigureAwait(true);
            if (last != null)
            {
                return last.Value + 1;
            }

            return 1;
        }

        /// <summary>
        /// Example: a cached tag "41" converts to 41 and proposes "42". With validate on, "42" is
        /// returned only if no item in the queryable has that tag; the count is not limited to this
        /// project or level. A cached tag that does not convert, such as one with letters, or a
        /// taken candidate falls through to the database's next-tag query for this project and
        /// level. With validate off, the candidate is returned unchecked.
        /// </summary>
        public async Task<string> GetNextTag(LevelDto level, bool validate = true)
        {
            if (!string.IsNullOrEmpty(LastCreatedTag))
            {
                int? tagNumber = LastCreatedTag.TryConvert<int?>();
                if (tagNumber != null)
                {
                    string nextTag = (tagNumber.Value + 1).ToString();

                    if (validate)
                    {
                        if (await Repository.GetQueryable<Data.Models.InventoryItem>().Where(x => x.Tag == nextTag).CountAsync().ConfigureAwait(true) == 0)
                        {
                            return nextTag;
                        }
                    }
                    else
                    {
                        return nextTag;
                    }
                }
            }

            return await Database.Queries.GetNextTag(Project.Guid, level.Guid).ConfigureAwait(true);
        }

        /// <summary>
        /// Proposes a number and an unvalidated tag for the add dialog. If no tag comes back, the
        /// tag text falls back to the number. After Ok, the created number and tag are cached so
        /// the next New continues from them, the Home tab count is updated, and the new item
        /// becomes the selection.
        /// </summary>
        public async Task<bool> New(LevelDto level)
        {
            var vm = new InventoryItemAddViewModel(Database, Project, level)
            {
                Number = await GetNextNumber(level).ConfigureAwait(true),
            };
            vm.TagString = await GetNextTag(level, false).ConfigureAwait(true) ?? vm.Number.ToString();

            var result = await ShowDialog(vm).ConfigureAwait(true);

            if (result.Type == DialogResultType.Ok)
            {
                // An Ok result must carry the created InventoryItem in Data. The lines below read
                // it without a null check.
                var ii = result.Data as Data.Models.InventoryItem;
                LastCreatedNumber = ii.Number;
                LastCreatedTag = ii.Tag;
                UpdateProjectInventoryItemCount();

                SelectedInventoryItems = new List<Guid> { ii.Guid };
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies one item into the given level under a new number and a validated tag. The
        /// progress dialog closes in the finally block, but exceptions, such as a missing source
        /// item, propagate to the caller. On success the copy becomes the selection.
        /// </summary>
        public async Task<bool> Copy(Guid sourceInventoryItem, LevelDto level)
        {
            ProgressDialogController pd = await ShowProgressDialog(null, "Messages.Processing".GetLocalized()).ConfigureAwait(true);
            InventoryItemDto copyDto = null;
            try
            {
                await Task.Run(async () =>
                {
                    // Uses its own repository, disposed right after the save, rather than the
                    // shared Repository used by LoadProject and GetNextNumber.
                    using (IRepository repo = GetRepository())
                    {
                        Data.Models.InventoryItem src = await repo.GetAsync<Data.Models.InventoryItem>(sourceInventoryItem).ConfigureAwait(true);
                        if (src == null)
                        {
                            throw new ISiManException("Messages.InventoryItemNotFound".GetLocalized());
                        }

                        var srcDto = InventoryItemDto.Create(src, Project, true);

                        // Clearing the cache makes both values come from the database, so the
                        // number is the level maximum plus one. A New after this copy also starts
                        // from the database again.
                        LastCreatedNumber = null;
                        LastCreatedTag = null;
                        int number = await GetNextNumber(level).ConfigureAwait(true);
                        string tag = await GetNextTag(level).ConfigureAwait(true);
                        copyDto = srcDto.Copy(number, tag);
                        copyDto.MapToModelObject(repo);
                        repo.Insert(copyDto.ModelObject);
                        await repo.SaveAsync().ConfigureAwait(true);
                    }

                    UpdateProjectInventoryItemCount();
                }).ConfigureAwait(true);
            }
            finally
            {
                pd.CloseDialog();
            }

            if (copyDto != null)
            {
                SelectedInventoryItems = new List<Guid> { copyDto.Guid };
                return true;
            }

            return false;
        }

        /// <summary>
        /// Example: three Guids show the plural message with the count "3"; a single Guid shows
        /// firstSelectedNumber. The archive flag selects both the confirmation dialog and the
        /// target state, Archived or Deleted. Rows are given a new state, not removed. An empty
        /// list or a declined dialog returns false with no change.
        /// </summary>
        public async Task<bool> Delete(List<Guid> guidsToDelete, string firstSelectedNumber, bool archive)
        {
            if (guidsToDelete.Count > 0)
            {
                string itemNumber;
                if (guidsToDelete.Count == 1)
                {
                    itemNumber = "InventoryItemPlusNumber".GetLocalized(firstSelectedNumber);
                }
                else
                {
                    itemNumber = "InventoryItemPlusCount".GetLocalized(guidsToDelete.Count.ToString());
                }

                DialogResult result;
                if (archive)
                {
                    result = await MainWindow.ShowArchiveDialog(itemNumber).ConfigureAwait(true);
                }
                else
                {
                    result = await MainWindow.ShowDeleteDialog(itemNumber).ConfigureAwait(true);
                }

                if (result.Type == DialogResultType.Yes)
                {
                    ProgressDialogController pd = await ShowProgressDialog(null, "Messages.Processing".GetLocalized()).ConfigureAwait(true);

                    try
                    {
                        await Task.Run(async () =>
                        {
                            await Database.Queries.InventoryItemChangeState(guidsToDelete, archive ? RecordStates.Archived : RecordStates.Deleted).ConfigureAwait(true);
                        }).ConfigureAwait(true);

                        UpdateProjectInventoryItemCount();
                    }
                    finally
                    {
                        pd.CloseDialog();
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shifts numbers in the level by +1 from startNumber. Validation errors from ModifyNumbers
        /// propagate after the progress dialog closes.
        /// </summary>
        public async Task Plus(Guid levelGuid, int startNumber)
        {
            ProgressDialogController pd = await ShowProgressDialog(null, "Messages.Processing".GetLocalized()).ConfigureAwait(true);
            try
            {
                await ModifyNumbers(levelGuid, startNumber, 1).ConfigureAwait(true);
            }
            finally
            {
                pd.CloseDialog();
            }
        }

        /// <summary>
        /// Shifts by -1, so the checks in ModifyNumbers decide whether the shift is allowed.
        /// </summary>
        public async Task Minus(Guid levelGuid, int startNumber)
        {
            ProgressDialogController pd = await ShowProgressDialog(null, "Messages.Processing".GetLocalized()).ConfigureAwait(true);
            try
            {
                await ModifyNumbers(levelGuid, startNumber, -1).ConfigureAwait(true);
            }
            finally
            {
                pd.CloseDialog();
            }
        }

        /// <summary>
        /// Lets the user choose the shift. An Ok result must come with Value set, since it is
        /// unwrapped without a check.
        /// </summary>
        public async Task<bool> PlusMinus(Guid levelGuid, int startNumber)
        {
            var vm = new PlusMinusViewModel();
            var result = await ShowDialog(vm).ConfigureAwait(true);

            if (result.Type == DialogResultType.Ok)
            {
                ProgressDialogController pd = await ShowProgressDialog(null, "Messages.Processing".GetLocalized()).ConfigureAwait(true);
                try
                {
                    await ModifyNumbers(levelGuid, startNumber, vm.Value.Value).ConfigureAwait(true);
                }
                finally
                {
                    pd.CloseDialog();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Number and tag resets are independent: either, both or neither may be filled in the
        /// dialog. Numbers are reset before tags. Only a tag reset is followed by updating the
        /// attachment prefix for the level. Returns true on Ok even if neither value was given.
        /// </summary>
        public async Task<bool> ResetOrder(Guid levelGuid)
        {
            var vm = new ResetOrderViewModel();
            var result = await ShowDialog(vm).ConfigureAwait(true);

            if (result.Type == DialogResultType.Ok)
            {
                ProgressDialogController pd = await ShowProgressDialog(null, "Messages.Processing".GetLocalized()).ConfigureAwait(true);
                try
                {
                    if (vm.NumberValue != null)
                    {
                        await ResetOrder(levelGuid, vm.NumberValue.Value, false).ConfigureAwait(true);
                    }

                    if (vm.TagValue != null)
                    {
                        await ResetOrder(levelGuid, vm.TagValue.Value, true).ConfigureAwait(true);

                        await Database.Multimedia.UpdateInventoryItemPrefix(Project.ModelObject, null, levelGuid).ConfigureAwait(true);
                    }
                }
                finally
                {
                    pd.CloseDialog();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The null-conditional makes a null list produce a null count argument for the message
        /// instead of throwing. The query call inside Task.Run is synchronous. The level tree is
        /// refreshed only when the levels-inspection setting is on.
        /// </summary>
        public async Task<bool> InspectionDate(List<Guid> inventoryItemGuids)
        {
            var vm = new DateDialogViewModel
            {
                Title = "InspectionDateTitle".GetLocalized(),
                Message = "Messages.ItemsInspectionDateInstructions".GetLocalized(inventoryItemGuids?.Count.ToString()),
                InputHint = "InspectionDate".GetLocalized(),
            };

            var result = await ShowDialog(vm).ConfigureAwait(true);
            if (result.Type == DialogResultType.Ok)
            {
                ProgressDialogController pd = await ShowProgressDialog(null, "Messages.Processing".GetLocalized()).ConfigureAwait(true);
                try
                {
                    await Task.Run(() =>
                    {
                        Database.Queries.InspectionDate(inventoryItemGuids, vm.Value);
                    }).ConfigureAwait(true);
                }
                finally
                {
                    pd.CloseDialog();
                }

                if (iSiMAN5.App.Program.Settings.LevelsInspection)
                {
                    await LevelsControl.Refresh().ConfigureAwait(true);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// An Ok result must come with SelectedItem set, since its Guid is read without a check.
        /// </summary>
        public async Task<bool> InspectionCycle(List<Guid> inventoryItemGuids)
        {
            var vm = new InspectionCycleViewModel(Project);
            var result = await ShowDialog(vm).ConfigureAwait(true);
            if (result.Type == DialogResultType.Ok)
            {
                ProgressDialogController pd = await ShowProgressDialog(null, "Messages.Processing".GetLocalized()).ConfigureAwait(true);
                try
                {
                    await Task.Run(() =>
                    {
                        Database.Queries.InspectionCycle(inventoryItemGuids, vm.SelectedItem.Guid);
                    }).ConfigureAwait(true);
                }
                finally
                {
                    pd.CloseDialog();
                }

                return true;
            }

            return false;
        }

        public async Task<bool> DiameterCorrect(List<Guid> inventoryItemGuids)
        {
            var vm = new DiameterCorrectionViewModel();
            var result = await ShowDialog(vm).ConfigureAwait(true);
            if (result.Type == DialogResultType.Ok)
            {
                ProgressDialogController pd = await ShowProgressDialog(null, "Messages.Processing".GetLocalized()).ConfigureAwait(true);
                try
                {
                    await Task.Run(() =>
                    {
                        Database.Queries.DiameterCorrect(inventoryItemGuids, false, vm.CircumferenceToDiameter);
                    }).ConfigureAwait(true);
                }
                finally
                {
                    pd.CloseDialog();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The edited work DTO is copied into a fresh Work model, which is passed with the types
        /// supported by its technology to the bulk query for every given item.
        /// </summary>
        public async Task<bool> TreeWork(List<Guid> inventoryItemGuids)
        {
            var vm = new WorkEditViewModel(Project);
            var result = await ShowDialog(vm).ConfigureAwait(true);
            if (result.Type == DialogResultType.Ok)
            {
                ProgressDialogController pd = await ShowProgressDialog(null, "Messages.Processing".GetLocalized()).ConfigureAwait(true);
                try
                {
                    await Task.Run(async () =>
                    {
                        var w = new Work();
                        vm.Work.MapToModelObject(w);
                        await Database.Queries.TreeWork(inventoryItemGuids, w, vm.Work.TechnologyDto.GetSupportedTypes()).ConfigureAwait(true);
                    }).ConfigureAwait(true);
                }
                finally
                {
                    pd.CloseDialog();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The dialog view model is disposed as soon as the dialog closes.
        /// </summary>
        public async Task History(Guid inventoryItemGuid, string inventoryItemNumber)
        {
            using (var vm = new HistoryViewModel(inventoryItemGuid, inventoryItemNumber, Database, Project))
            {
                await ShowDialog(vm).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// The dialog edits the shared FilterSetup in place. No reload happens here.
        /// </summary>
        public async Task Filter()
        {
            var vm = new FilterEditViewModel(Database, FilterSetup, Project);
            await ShowDialog(vm).ConfigureAwait(true);
        }

        /// <summary>
        /// Resets the filter, moves the level tree to the item's level, selects the item and opens
        /// the standard view. Items are reloaded once at the end, after the flag is lowered.
        /// Returns false when the item does not exist or its level cannot be selected.
        /// </summary>
        public async Task<bool> ShowInventoryItem(Guid inventoryItemGuid)
        {
            using (IRepository repo = GetRepository())
            {
                Data.Models.InventoryItem inventoryItem = await repo.GetAsync<Data.Models.InventoryItem>(inventoryItemGuid).ConfigureAwait(false);
                if (inventoryItem != null)
                {
                    InventoryItemLoadingSuspended = true;
                    try
                    {
                        FilterSetup.SetDefaults();

                        if (LevelsControl.SelectLevel(inventoryItem.LevelGuid))
                        {
                            SelectedInventoryItems = new List<Guid> { inventoryItem.Guid };
                            await InventoryItemDetailControl.ShowView(InventoryItemViewBase.InventoryItemViewType.Standard).ConfigureAwait(true);
                            InventoryItemLoadingSuspended = false;
                            await ReloadInventoryItems().ConfigureAwait(true);
                            return true;
                        }

                        InventoryItemLoadingSuspended = false;
                    }
                    catch (Exception)
                    {
                        InventoryItemLoadingSuspended = false;
                        throw;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike ShowInventoryItem, this keeps the current filter and detail view and only changes
        /// level and selection. The finally block lowers the flag on every path, including a
        /// missing item.
        /// </summary>
        public async Task<bool> SelectInventoryItem(Guid inventoryItemGuid)
        {
            try
            {
                InventoryItemLoadingSuspended = true;
                using (IRepository repo = GetRepository())
                {
                    Data.Models.InventoryItem inventoryItem = await repo.GetAsync<Data.Models.InventoryItem>(inventoryItemGuid).ConfigureAwait(false);
                    if (inventoryItem != null)
                    {
                        if (LevelsControl.SelectLevel(inventoryItem.LevelGuid))
                        {
                            SelectedInventoryItems = new List<Guid> { inventoryItem.Guid };
                            InventoryItemLoadingSuspended = false;
                            await ReloadInventoryItems().ConfigureAwait(true);
                            return true;
                        }
                    }
                }
            }
            finally
            {
                InventoryItemLoadingSuspended = false;
            }

            return false;
        }

        /// <summary>
        /// Selects the item that owns the work without changing the selected level, then opens the
        /// standard view. After the reload, the work is selected once the basic view has loaded it,
        /// if that is the active view.
        /// </summary>
        public async Task ShowWork(Guid workGuid)
        {
            using (IRepository repo = GetRepository())
            {
                Work work = await repo.GetAsync<Work>(workGuid).ConfigureAwait(false);
                if (work != null)
                {
                    InventoryItemLoadingSuspended = true;
                    try
                    {
                        FilterSetup.SetDefaults();
                        SelectedInventoryItems = new List<Guid> { work.InventoryItemGuid };
                        await InventoryItemDetailControl.ShowView(InventoryItemViewBase.InventoryItemViewType.Standard).ConfigureAwait(true);
                        InventoryItemLoadingSuspended = false;
                        await ReloadInventoryItems().ConfigureAwait(true);
                        if (InventoryItemDetailControl.ActiveView is BasicViewModel basic)
                        {
                            basic.SelectWorkAfterLoad(work.Guid);
                        }

                    }
                    catch (Exception)
                    {
                        InventoryItemLoadingSuspended = false;
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Synchronous and without a reload. The selection is cleared in place, so no
        /// PropertyChanged is raised for SelectedInventoryItems.
        /// </summary>
        public bool ShowLevel(Guid levelGuid)
        {
            FilterSetup.SetDefaults();
            if (LevelsControl.SelectLevel(levelGuid))
            {
                SelectedInventoryItems.Clear();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shows every item linked to the work order: the filter is reset, then set to any
        /// tree-work state and this single work order, and applied with Update. The root is
        /// selected so all levels are in scope before the map view opens and items reload.
        /// </summary>
        public async Task<bool> ShowMap(WorkOrderDto workOrder)
        {
            InventoryItemLoadingSuspended = true;
            try
            {
                FilterSetup.SetDefaults();
                FilterSetup.TreeWorkFilterState = iSiMAN5.App.Model.Filter.TreeWorkStates.Any;
                FilterSetup.WorkOrderFilter = new List<Guid> { workOrder.Guid };
                FilterSetup.Update();
                if (LevelsControl.SelectRoot())
                {
                    SelectedInventoryItems.Clear();
                    await InventoryItemDetailControl.ShowView(InventoryItemViewBase.InventoryItemViewType.Map).ConfigureAwait(true);
                    InventoryItemLoadingSuspended = false;
                    await ReloadInventoryItems().ConfigureAwait(true);
                    return true;
                }
            }
            catch (Exception)
            {
                InventoryItemLoadingSuspended = false;
                throw;
            }

            return false;
        }

        /// <summary>
        /// Same sequence as the work-order overload, but the stored query result becomes the
        /// filter.
        /// </summary>
        public async Task<bool> ShowMap(QueryResult queryResults)
        {
            InventoryItemLoadingSuspended = true;
            try
            {
                FilterSetup.SetDefaults();
                FilterSetup.QueryFilter = queryResults;
                FilterSetup.Update();
                if (LevelsControl.SelectRoot())
                {
                    SelectedInventoryItems.Clear();
                    await InventoryItemDetailControl.ShowView(InventoryItemViewBase.InventoryItemViewType.Map).ConfigureAwait(true);
                    InventoryItemLoadingSuspended = false;
                    await ReloadInventoryItems().ConfigureAwait(true);
                    return true;
                }
            }
            catch (Exception)
            {
                InventoryItemLoadingSuspended = false;
                throw;
            }

            return false;
        }

        /// <summary>
        /// Keeps the current level and filter. The map is asked to select the work's tag before
        /// items reload.
        /// </summary>
        public async Task ShowTagInMap(InventoryItemDto inventoryItem, WorkDto work)
        {
            InventoryItemLoadingSuspended = true;
            try
            {
                SelectedInventoryItems = new List<Guid> { inventoryItem.Guid };
                await InventoryItemDetailControl.ShowView(InventoryItemViewBase.InventoryItemViewType.Map).ConfigureAwait(true);
                if (InventoryItemDetailControl.GetView(InventoryItemViewBase.InventoryItemViewType.Map) is MapViewModel map)
                {
                    map.SelectWorkTag(work.Guid);
                }

                InventoryItemLoadingSuspended = false;
                await ReloadInventoryItems().ConfigureAwait(true);
            }
            catch (Exception)
            {
                InventoryItemLoadingSuspended = false;
                throw;
            }
        }

        /// <summary>
        /// Same sequence as ShowTagInMap, but asks the map to add a tag for the work instead of
        /// selecting one.
        /// </summary>
        public async Task AddTagInMap(InventoryItemDto inventoryItem, WorkDto work)
        {
            InventoryItemLoadingSuspended = true;
            try
            {
                SelectedInventoryItems = new List<Guid> { inventoryItem.Guid };
                await InventoryItemDetailControl.ShowView(InventoryItemViewBase.InventoryItemViewType.Map).ConfigureAwait(true);
                if (InventoryItemDetailControl.GetView(InventoryItemViewBase.InventoryItemViewType.Map) is MapViewModel map)
                {
                    map.AddWorkTag(work.Guid);
                }

                InventoryItemLoadingSuspended = false;
                await ReloadInventoryItems().ConfigureAwait(true);
            }
            catch (Exception)
            {
                InventoryItemLoadingSuspended = false;
                throw;
            }
        }

        /// <summary>
        /// Declared async void, so callers such as New, Copy and Delete go on without waiting for
        /// the Home tab count to update. Exceptions from the update are not observed by them.
        /// </summary>
        public async void UpdateProjectInventoryItemCount()
        {
            if (MainWindow.FindTab(x => x is HomeViewModel).FirstOrDefault() as HomeViewModel is HomeViewModel homeVm &&
                homeVm.MainControl is ProjectListViewModel projectsVm)
            {
                await projectsVm.UpdateInventoryItemsCount().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// With &amp;&amp; binding tighter than ||: when the multimedia view is neither active nor
        /// detached, SelectAttachment is not called and the Guid is stored for selection after
        /// loading. When it is active or detached, it tries to select at once and stores the Guid
        /// only if that fails. The view is shown in both cases.
        /// </summary>
        public async Task ShowMultimediaCenter(Guid attachmentGuid)
        {
            if (InventoryItemDetailControl.GetView(InventoryItemViewBase.InventoryItemViewType.Multimedia) is MultimediaViewModel multimedia)
            {
                if (!multimedia.IsActive && !multimedia.Detached || !multimedia.SelectAttachment(attachmentGuid))
                {
                    multimedia.SelectAfterLoading = attachmentGuid;
                }

                await InventoryItemDetailControl.ShowView(InventoryItemViewBase.InventoryItemViewType.Multimedia).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Loads the project with its settings, UDF settings and level settings in one query. A
        /// missing project throws a localized exception, which Init and Reload turn into an error
        /// dialog.
        /// </summary>
        private async Task LoadProject(Guid projectGuid)
        {
            Repository.Context.AutoDetectChangesEnabled = false;   // Setting only valid for current repository object
            Data.Models.Project model = await Repository.GetQueryable<Data.Models.Project>().
                Where(x => x.Guid == projectGuid).
                Include(x => x.ProjectSettings).
                Include(x => x.ProjectSettings.UdfSettings).
                Include(x => x.ProjectSettings.LevelSettings).
                FirstOrDefaultAsync().ConfigureAwait(true);
            if (model == null)
            {
                throw new ISiManException("Messages.ProjectNotFound".GetLocalized());
            }

            Project = ProjectDto.CreateFull(model);
            Title = Project.Name;
        }

        private async void Export()
        {
            try
            {
                List<Guid> filteredLevels = LevelsToDisplay.Select(x => x.Guid).ToList();
                // The table view is passed only when the Table view is a TableViewModel; otherwise
                // the `as` gives null.
                using (var vm = new ExportViewModel(Database, Project, filteredLevels, InventoryItemListControl.GetSelectedData(), FilterSetup, InventoryItemListControl.GetFilteredData(), InventoryItemDetailControl.GetView(InventoryItemViewBase.InventoryItemViewType.Table) as TableViewModel))
                {
                    await MainWindow.ShowDialog(vm).ConfigureAwait(true);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await MainWindow.ShowErrorDialog(e.Message).ConfigureAwait(true);
            }
        }

        private async void ImportAttachments()
        {
            try
            {
                // Nothing opens unless the media storage check passes. Items are reloaded only
                // when the import dialog returns Ok.
                if (await CheckMediaStorage(this).ConfigureAwait(true))
                {
                    List<Guid> filteredLevels = LevelsToDisplay.Select(x => x.Guid).ToList();
                    using (var vm = new ImportAttachmentsViewModel(Database, Project, filteredLevels, InventoryItemListControl.GetSelectedData()))
                    {
                        DialogResult result = await MainWindow.ShowDialog(vm).ConfigureAwait(true);
                        if (result.Type == DialogResultType.Ok)
                        {
                            await ReloadInventoryItems().ConfigureAwait(true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await MainWindow.ShowErrorDialog(e.Message).ConfigureAwait(true);
            }
        }

        private async void Print()
        {
            try
            {
                List<Guid> filteredLevels = LevelsToDisplay.Select(x => x.Guid).ToList();
                using (var vm = new PrintViewModel(Database, Project, filteredLevels, InventoryItemListControl.GetSelectedData(), FilterSetup, InventoryItemListControl.GetFilteredData()))
                {
                    await MainWindow.ShowDialog(vm).ConfigureAwait(true);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await MainWindow.ShowErrorDialog(e.Message).ConfigureAwait(true);
            }
        }

        private async void OpenBin()
        {
            using (var vm = new BinViewModel(Database, Project))
            {
                await MainWindow.ShowDialog(vm).ConfigureAwait(true);
                // The level tree is refreshed only when items were restored, so closing the bin
                // without restoring costs no reload.
                if (vm.RestoreDone)
                {
                    await LevelsControl.Refresh().ConfigureAwait(true);
                }
            }
        }

        private async void LookuptableManager()
        {
            using (var vm = new LookuptableManagerViewModel(Database, Project))
            {
                await vm.ShowDialogWindow().ConfigureAwait(true);
                // Lookup table changes trigger a full project Reload, not just an item refresh.
                if (vm.ChangesMade)
                {
                    await Reload().ConfigureAwait(true);
                }
            }
        }

        private async void WorkOrderManager()
        {
            using (var vm = new WorkOrderManagerViewModel(Database, Project))
            {
                await vm.ShowDialogWindow().ConfigureAwait(true);
                // Example: if work changed while the map view is shown with no work order filter,
                // nothing reloads. A done date being set always reloads, and so does a work change
                // while a work order filter is active or the table view is shown.
                if (vm.DoneDateSet || (vm.WorkChanged && (FilterSetup.IsWorkOrderFilterSet || InventoryItemDetailControl.ActiveView.ViewType == InventoryItemViewBase.InventoryItemViewType.Table)))
                {
                    await ReloadInventoryItems().ConfigureAwait(true);
                }
            }
        }

        private async void EcoMonitor()
        {
            using (var vm = new EcoMonitorViewModel(Database, Project, LevelsToDisplay.Select(x => x.Guid).ToList(), InventoryItemListControl.GetSelectedData(), FilterSetup, InventoryItemListControl.GetFilteredData()))
            {
                await vm.ShowDialogWindow().ConfigureAwait(true);
            }
        }

        private async void QueryManager()
        {
            using (var queryManager = new QueryManagerViewModel(Database, Project))
            {
                await MainWindow.ShowDialog(queryManager).ConfigureAwait(true);
            }
        }

        private async void ChartManager()
        {
            using (var chartManager = new ChartManagerViewModel(Database, Project, LevelsToDisplay.Select(x => x.Guid).ToList(), InventoryItemListControl.GetSelectedData(), FilterSetup, InventoryItemListControl.GetFilteredData()))
            {
                await MainWindow.ShowDialog(chartManager).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Example: start 5 with difference -2 gives 3, which is at least 1, so the level is
        /// checked for items numbered 3 or 4 (at least start plus difference, below start). Those
        /// numbers are where items from 5 on would land, so any match throws. Start 2 with -2 gives
        /// 0 and throws. Positive shifts skip both checks. A difference of 0 returns before any
        /// query.
        /// </summary>
        private async Task ModifyNumbers(Guid levelGuid, int startNumber, int difference)
        {
            await Task.Run(() =>
            {
                using (IRepository repo = GetRepository())
                {
                    if (difference == 0)
                    {
                        return;
                    }

                    if (difference < 0 && startNumber + difference < 1)
                    {
                        throw new ISiManException("Messages.ModifyNumbersNotAllowedMinOne".GetLocalized());
                    }

                    if (difference < 0)
                    {
                        if (repo.GetQueryable<Data.Models.InventoryItem>().
                            Where(x => x.LevelGuid == levelGuid && x.Number < startNumber && x.Number >= startNumber + difference).
                            Count() != 0)
                        {
                            throw new ISiManException("Messages.ModifyNumbersNotAllowedUnique".GetLocalized());
                        }
                    }

                    // The repository above is used only for the uniqueness check; the shift itself
                    // runs through the database queries.
                    Database.Queries.ModifyNumbers(levelGuid, startNumber, difference);
                }
            }).ConfigureAwait(true);
        }

        private async Task ResetOrder(Guid levelGuid, int startNumber, bool resetTag)
        {
            await Task.Run(async () =>
            {
                // Checked inside the task, so the exception reaches the caller through the await
                // and the progress dialog still closes in the caller's finally.
                if (startNumber < 1)
                {
                    throw new ISiManException("Messages.ResetOrderNotAllowedMinOne".GetLocalized());
                }

                if (resetTag)
                {
                    await Database.Queries.ResetTags(levelGuid, startNumber).ConfigureAwait(true);
                }
                else
                {
                    await Database.Queries.ResetNumbers(levelGuid, startNumber).ConfigureAwait(true);
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Fires on CheckedLevels changes only. The cached number is cleared so the next New reads
        /// the level maximum again; the cached tag is kept. Example: with a maximum depth of 3,
        /// checked levels at depths 2 and 3 leave only the depth-3 levels in LevelsToDisplay.
        /// </summary>
        private void LevelsControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LevelListViewModel.CheckedLevels))
            {
                LastCreatedNumber = null;
                LevelsToDisplay = LevelsControl.CheckedLevels.Where(x => x.Depth == Project.GetMaxLevelDepth()).ToList();
            }
        }
    }
}
