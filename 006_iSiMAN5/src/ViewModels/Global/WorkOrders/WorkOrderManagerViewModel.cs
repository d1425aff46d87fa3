/*
 * Backs a window that lists one project's work orders in one grid and the selected order's work
 * items in a second grid. Setting DisplayMode reloads the orders, and setting SelectedWorkOrder
 * reloads the work. The constructor's PropertyChanged handler drives both reloads, so the setters
 * only raise notifications. Each action first checks its Can property, then asks for confirmation
 * or input. It runs the repository or query work inside Task.Run behind a progress dialog, reloads
 * what changed, and logs and shows any exception. The work grid's columns are built in code once
 * the view attaches, and nothing loads until Init or a display mode change.
 */
using iSiMAN5.App;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Syncfusion.UI.Xaml.Grid.Converter;

namespace iSiMAN5.ViewModels.Global.WorkOrders
{
    /// <summary>
    /// Needs the database and the project DTO. The project supplies the Guid that filters both the
    /// order query and the level preload, and the level settings that become one grid column each.
    /// </summary>
    public class WorkOrderManagerViewModel : WindowViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Fixed for the life of the view model. Every query, dialog and child view model created
        /// here receives this same project.
        /// </summary>
        private readonly ProjectDto _project;

        /// <summary>
        /// Holds the mapping names of the level columns and the inventory number column, filled by
        /// InitWorkColumns. LoadWork turns them into ascending sorts. It stays null until the view
        /// attaches, so work loaded earlier is not given a default sort.
        /// </summary>
        private List<string> _workSortColumns;

        /// <summary>
        /// A single instance kept for the whole window, so SetLongTechnologyDescriptionColumn can
        /// find it with Contains and remove it by reference. A new column object each time would
        /// never match the one already in WorkColumns. The width is fixed at 400 with wrapping, and
        /// ColumnSizer None keeps the grid's automatic sizing from changing it.
        /// </summary>
        private readonly Syncfusion.UI.Xaml.Grid.GridTextColumn _technologyLongDescriptionColumn = new Syncfusion.UI.Xaml.Grid.GridTextColumn()
        {
            HeaderText = App.Localization.LocalizationHelper.GetLocalized("TechnologyLongDescription"),
            MappingName = "TechnologyDto.LongDescription",
            TextWrapping = TextWrapping.Wrap,
            ColumnSizer = Syncfusion.UI.Xaml.Grid.GridLengthUnitType.None,
            Width = 400,
            ImmediateUpdateColumnFilter = true
        };

        /// <summary>
        /// DisplayModeIndex casts directly to and from this enum, so Active is index 0 and Archived
        /// is index 1. Reordering the members changes which index selects which mode.
        /// </summary>
        private enum DisplayModes
        {
            Active,
            Archived
        };

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Only wires the handlers and loads nothing. The settings subscription made here keeps
        /// this instance referenced by Program.Settings until Dispose removes it.
        /// </summary>
        public WorkOrderManagerViewModel(IDatabase database, ProjectDto project)
        {
            _project = project;
            Database = database;

            Title = $"{LocalizationHelper.GetLocalized("WorkOrderManager")} - {_project.Name}";

            // An async void handler, so each reload starts after the setter has returned and runs
            // on its own. Both LoadWorkOrders and LoadWork catch their own exceptions, so none
            // reach this handler.
            PropertyChanged += async (o, e) =>
            {
                if (e.PropertyName == nameof(DisplayMode))
                {
                    await LoadWorkOrders();
                }
                else if (e.PropertyName == nameof(SelectedWorkOrder))
                {
                    await LoadWork();
                }
            };

            // Any Add, Remove or Clear on the selection collection re-evaluates the
            // selection-dependent Can properties. That includes the Clear inside LoadWork, which
            // disables the work buttons while the new rows load.
            SelectedWork.CollectionChanged += (o, e) =>
            {
                OnPropertyChanged(nameof(CanWorkDone));
                OnPropertyChanged(nameof(CanWorkAccept));
                OnPropertyChanged(nameof(CanWorkDoneAccept));
                OnPropertyChanged(nameof(CanWorkRemove));
                OnPropertyChanged(nameof(CanShowInventoryItem));
                OnPropertyChanged(nameof(CanHistory));
                OnPropertyChanged(nameof(CanWorkAttachments));
            };

            // Deferred until the view attaches because the state column's cell template is read
            // from _window.Resources, which does not exist at construction time.
            ViewAttached += (o, e) =>
            {
                InitWorkColumns();
            };

            // Lets the long technology description column appear or disappear while the window
            // stays open.
            Program.Settings.PropertyChanged += Settings_PropertyChanged;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Raises DisplayModeIndex and CanNew before DisplayMode itself. The DisplayMode
        /// notification is the one the constructor's handler turns into a reload. For example,
        /// switching from Active to Archived disables New and reloads the list with the archived
        /// record-state filter.
        /// </summary>
        private DisplayModes DisplayMode
        {
            get { return _displayMode; }
            set
            {
                if (_displayMode == value)
                {
                    return;
                }

                _displayMode = value;

                OnPropertyChanged(nameof(DisplayModeIndex));
                OnPropertyChanged(nameof(CanNew));
                OnPropertyChanged(nameof(DisplayMode));
            }
        }
        private DisplayModes _displayMode;

        /// <summary>
        /// An integer bridge for the view: 0 means Active and 1 means Archived. The value goes
        /// through DisplayMode, so setting 1 triggers the archived reload.
        /// </summary>
        public int DisplayModeIndex
        {
            get { return (int)DisplayMode; }
            set
            {
                if (DisplayModeIndex == value)
                {
                    return;
                }

                DisplayMode = (DisplayModes)value;
                OnPropertyChanged(nameof(DisplayModeIndex));
            }
        }

        /// <summary>
        /// Each load replaces the whole collection instead of clearing and refilling it, so the
        /// grid rebinds once to the finished list.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<WorkOrderDto> WorkOrders
        {
            get { return _workOrders; }
            set
            {
                if (Equals(WorkOrders, value))
                {
                    return;
                }

                _workOrders = value;
                OnPropertyChanged(nameof(WorkOrders));
            }
        }
        private System.Collections.ObjectModel.ObservableCollection<WorkOrderDto> _workOrders;

        /// <summary>
        /// Nearly every Can property depends on the selected order, so all of them are re-raised
        /// here. SelectedWorkOrder is raised last, and that notification makes the constructor's
        /// handler call LoadWork for the new order.
        /// </summary>
        public WorkOrderDto SelectedWorkOrder
        {
            get { return _selectedWorkOrder; }
            set
            {
                if (Equals(_selectedWorkOrder, value))
                {
                    return;
                }

                _selectedWorkOrder = value;
                OnPropertyChanged(nameof(CanEdit));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged(nameof(CanLock));
                OnPropertyChanged(nameof(CanArchive));
                OnPropertyChanged(nameof(CanWorkDone));
                OnPropertyChanged(nameof(CanWorkAccept));
                OnPropertyChanged(nameof(CanWorkDoneAccept));
                OnPropertyChanged(nameof(CanWorkAdd));
                OnPropertyChanged(nameof(CanWorkRemove));
                OnPropertyChanged(nameof(CanShowMap));
                OnPropertyChanged(nameof(CanExport));
                OnPropertyChanged(nameof(CanWorkPrint));
                OnPropertyChanged(nameof(CanWorkRefresh));
                OnPropertyChanged(nameof(CanAttachments));
                OnPropertyChanged(nameof(CanWorkAttachments));
                OnPropertyChanged(nameof(SelectedWorkOrder));
            }
        }
        private WorkOrderDto _selectedWorkOrder;

        /// <summary>
        /// Kept apart from SelectedWorkOrder. This class never maps the index to an item, so
        /// setting it selects a row only through the view's binding. It starts at -1, meaning no
        /// row. Setting the value it already has raises nothing, so if it is already 0 after a
        /// reload, assigning 0 again has no effect.
        /// </summary>
        public int SelectedWorkOrderIndex
        {
            get { return _selectedWorkOrderIndex; }
            set
            {
                if (_selectedWorkOrderIndex == value)
                {
                    return;
                }

                _selectedWorkOrderIndex = value;
                OnPropertyChanged(nameof(SelectedWorkOrderIndex));
            }
        }
        private int _selectedWorkOrderIndex = -1;

        /// <summary>
        /// CanExport and CanWorkPrint read Work.Count. They are raised only when a new collection
        /// is assigned here, not when the existing collection changes.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<WorkOrderWorkDto> Work
        {
            get { return _work; }
            set
            {
                if (Equals(Work, value))
                {
                    return;
                }

                _work = value;
                OnPropertyChanged(nameof(CanExport));
                OnPropertyChanged(nameof(CanWorkPrint));
                OnPropertyChanged(nameof(Work));
            }
        }
        private System.Collections.ObjectModel.ObservableCollection<WorkOrderWorkDto> _work;

        /// <summary>
        /// Typed as object because it holds whatever rows the grid reports as selected. Code that
        /// reads it either uses OfType, which skips entries of other types, or a direct cast to
        /// WorkOrderWorkDto, which throws on them.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<object> SelectedWork
        {
            get { return _selectedWork; }
            set
            {
                if (Equals(_selectedWork, value))
                {
                    return;
                }

                _selectedWork = value;

                OnPropertyChanged(nameof(CanWorkDone));
                OnPropertyChanged(nameof(CanWorkAccept));
                OnPropertyChanged(nameof(CanWorkDoneAccept));
                OnPropertyChanged(nameof(CanWorkRemove));
                OnPropertyChanged(nameof(CanShowInventoryItem));
                OnPropertyChanged(nameof(CanHistory));
                OnPropertyChanged(nameof(CanWorkAttachments));
                OnPropertyChanged(nameof(SelectedWork));
            }
        }
        private System.Collections.ObjectModel.ObservableCollection<object> _selectedWork = new System.Collections.ObjectModel.ObservableCollection<object>();

        /// <summary>
        /// Bound to the work grid as its column set. InitWorkColumns assigns it once, and
        /// SetLongTechnologyDescriptionColumn later inserts into or removes from this same
        /// instance.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Syncfusion.UI.Xaml.Grid.GridColumn> WorkColumns
        {
            get { return _workColumns; }
            set
            {
                if (Equals(WorkColumns, value))
                {
                    return;
                }

                _workColumns = value;
                OnPropertyChanged(nameof(WorkColumns));
            }
        }
        private System.Collections.ObjectModel.ObservableCollection<Syncfusion.UI.Xaml.Grid.GridColumn> _workColumns;

        /// <summary>
        /// Nothing in this class assigns it. While it is null, LoadWork skips the default sort.
        /// </summary>
        public Syncfusion.Data.ICollectionViewAdv WorkView
        {
            get { return _workView; }
            set
            {
                if (Equals(_workView, value))
                {
                    return;
                }

                _workView = value;
                OnPropertyChanged(nameof(WorkView));
            }
        }
        private Syncfusion.Data.ICollectionViewAdv _workView;

        /// <summary>
        /// Becomes true after a done or done-and-accept update that changed at least one row.
        /// Nothing here resets it, so it stays true for the rest of the window's life.
        /// </summary>
        public bool DoneDateSet
        {
            get { return _doneDateSet; }
            private set
            {
                if (_doneDateSet == value)
                {
                    return;
                }

                _doneDateSet = value;
                OnPropertyChanged(nameof(DoneDateSet));
            }
        }
        private bool _doneDateSet;

        /// <summary>
        /// Becomes true after any add or remove that changed at least one row, and nothing here
        /// resets it.
        /// </summary>
        public bool WorkChanged
        {
            get { return _workChanged; }
            private set
            {
                if (_workChanged == value)
                {
                    return;
                }

                _workChanged = value;
                OnPropertyChanged(nameof(WorkChanged));
            }
        }
        private bool _workChanged;

        /// <summary>
        /// True while LoadWork queries the database. It is cleared in LoadWork's finally block, so
        /// a failed load also clears it.
        /// </summary>
        public bool LoadingWork
        {
            get { return _loadingWork; }
            set
            {
                if (_loadingWork == value)
                {
                    return;
                }

                _loadingWork = value;
                OnPropertyChanged(nameof(LoadingWork));
            }
        }
        private bool _loadingWork;

        #endregion Public Properties

        #region New

        /// <summary>
        /// Only available in Active mode. On Ok, the list is reloaded and the new order is
        /// selected by the Guid carried on the dialog's WorkOrder. Any other result leaves the list
        /// as it is.
        /// </summary>
        public async void New()
        {
            if (!CanNew)
            {
                return;
            }

            try
            {
                var vm = new WorkOrderEditViewModel(Database, _project);

                var result = await ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    await LoadWorkOrders(vm.WorkOrder.Guid);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Archived lists cannot receive new orders, because a new order would not appear under the
        /// archived filter.
        /// </summary>
        public bool CanNew => DisplayMode == DisplayModes.Active;

        #endregion New

        #region Edit

        /// <summary>
        /// Hands the selected DTO to the dialog and ignores the dialog's result. The list is not
        /// reloaded afterwards.
        /// </summary>
        public async void Edit()
        {
            if (!CanEdit)
            {
                return;
            }

            try
            {
                var vm = new WorkOrderEditViewModel(Database, SelectedWorkOrder, _project);
                await ShowDialog(vm);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public bool CanEdit => SelectedWorkOrder != null && SelectedWorkOrder.RecordState == Data.Models.Base.RecordStates.Active;

        #endregion Edit

        #region Delete

        /// <summary>
        /// After confirmation, reloads the entity, removes all of its work through the DTO, then
        /// marks the entity Deleted and saves, in that order. If the entity is no longer found,
        /// nothing is changed, but the list is still reloaded. The reload passes no Guid, so the
        /// first remaining order becomes selected.
        /// </summary>
        public async void Delete()
        {
            if (!CanDelete)
            {
                return;
            }

            try
            {
                var question = LocalizationHelper.GetLocalized("WorkOrderWithNumber", SelectedWorkOrder.Number);
                if ((await ShowDeleteDialog(question)).Type == DialogResultType.Yes)
                {
                    //process
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));

                    try
                    {
                        // The repository is disposed only after the awaited Task.Run finishes, because
                        // the await sits inside the using block.
                        using (var repo = GetRepository())
                        {
                            await Task.Run(async () =>
                            {
                                var workOrder = await repo.GetAsync<WorkOrder>(SelectedWorkOrder.Guid);
                                if (workOrder != null)
                                {
                                    await SelectedWorkOrder.RemoveAllWork(Database);

                                    repo.Delete(workOrder, Data.Models.Base.RecordStates.Deleted);
                                    await repo.SaveAsync();
                                }
                            });
                        }
                    }
                    finally
                    {
                        pd.CloseDialog();
                    }

                    //renew list
                    await LoadWorkOrders();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public bool CanDelete => SelectedWorkOrder != null && SelectedWorkOrder.RecordState == Data.Models.Base.RecordStates.Active;

        #endregion Delete

        #region Lock

        /// <summary>
        /// Asks for confirmation, then sets Locked on both the stored entity and the selected DTO.
        /// The in-memory order then matches the database without a reload. Both flags are set only
        /// when the entity is found.
        /// </summary>
        public async void Lock()
        {
            if (!CanLock)
            {
                return;
            }

            try
            {
                if ((await ShowConfirmDialog(LocalizationHelper.GetLocalized("Messages.Question"), LocalizationHelper.GetLocalized("Messages.LockWorkOrder", SelectedWorkOrder.Number))).Type == DialogResultType.Yes)
                {
                    //process
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));

                    try
                    {
                        // Like Delete, this runs the lookup and save on a worker thread, and disposes
                        // the repository once the awaited task completes.
                        using (var repo = GetRepository())
                        {
                            await Task.Run(async () =>
                            {
                                var model = await repo.GetAsync<WorkOrder>(SelectedWorkOrder.Guid);
                                if (model != null)
                                {
                                    model.Locked = true;
                                    SelectedWorkOrder.Locked = true;

                                    await repo.SaveAsync();
                                }
                            });
                        }
                    }
                    finally
                    {
                        //process end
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
        /// Nothing in this class clears Locked, so locking is one way from this screen. A locked
        /// order still accepts done and acceptance dates, because only CanWorkAdd and CanWorkRemove
        /// check Locked.
        /// </summary>
        public bool CanLock => SelectedWorkOrder != null && !SelectedWorkOrder.Locked && SelectedWorkOrder.RecordState == Data.Models.Base.RecordStates.Active;

        #endregion Lock

        #region Archive

        /// <summary>
        /// Only changes the order's RecordState to Archived and leaves its work untouched. The
        /// following reload uses the current mode's record-state filter, so in Active mode the
        /// archived order drops out of the list and the first remaining order is selected.
        /// </summary>
        public async void Archive()
        {
            if (!CanArchive)
            {
                return;
            }

            try
            {
                var question = LocalizationHelper.GetLocalized("WorkOrderWithNumber", SelectedWorkOrder.Number);
                if ((await ShowArchiveDialog(question)).Type == DialogResultType.Yes)
                {
                    //process
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));

                    try
                    {
                        using (var repo = GetRepository())
                        {
                            await Task.Run(async () =>
                            {
                                var model = await repo.GetAsync<WorkOrder>(SelectedWorkOrder.Guid);
                                if (model != null)
                                {
                                    model.RecordState = Data.Models.Base.RecordStates.Archived;

                                    await repo.SaveAsync();
                                }
                            });
                        }
                    }
                    finally
                    {
                        //process end
                        pd.CloseDialog();
                    }

                    //renew list
                    await LoadWorkOrders();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public bool CanArchive => SelectedWorkOrder != null && SelectedWorkOrder.RecordState == Data.Models.Base.RecordStates.Active;

        #endregion Archive

        #region WorkDone

        /// <summary>
        /// Asks for a date, then sets only the done date (done true, acceptance false) on the
        /// selected rows. It then runs inventory item auto-archive for the same Guids, whether or
        /// not any row changed. For example, if three rows are updated, cnt is 3: the work reloads,
        /// which clears the selection, and DoneDateSet becomes true. If cnt is 0, nothing reloads
        /// and DoneDateSet keeps its value.
        /// </summary>
        public async void WorkDone()
        {
            if (!CanWorkDone)
            {
                return;
            }

            try
            {
                var vm = new Dialogs.DateDialogViewModel()
                {
                    Title = LocalizationHelper.GetLocalized("DoneDate"),
                    Message = LocalizationHelper.GetLocalized("Messages.WorkOrderWorkDone"),
                    InputHint = LocalizationHelper.GetLocalized("DoneDate")
                };

                var result = await ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    //process
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));
                    var cnt = 0;
                    try
                    {
                        await Task.Run(async () =>
                        {
                            // The Guids are captured from the selection; OfType skips any entry that
                            // is not a work row.
                            var selectedWorkGuids = SelectedWork.OfType<WorkOrderWorkDto>().Select(x => x.Guid).ToList();
                            cnt = await Database.Queries.SetWorkDoneAcceptanceDate(selectedWorkGuids, vm.Value, true, false);

                            await Database.Queries.InventoryItemAutoArchive(selectedWorkGuids);
                        });

                        if (cnt > 0)
                        {
                            // Started without await, so the progress dialog below may close while the
                            // reload is still running.
                            LoadWork();
                            DoneDateSet = true;
                        }
                    }
                    finally
                    {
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
        /// All three date actions share this rule: an active order and at least one selected row.
        /// Locked is not checked here.
        /// </summary>
        public bool CanWorkDone => SelectedWorkOrder != null && SelectedWorkOrder.RecordState == Data.Models.Base.RecordStates.Active && (SelectedWork != null && SelectedWork.Count > 0);

        #endregion WorkDone

        #region WorkAccept

        /// <summary>
        /// Sets only the acceptance date (done false, acceptance true). Unlike the done paths, it
        /// skips auto-archive and leaves DoneDateSet unchanged.
        /// </summary>
        public async void WorkAccept()
        {
            if (!CanWorkAccept)
            {
                return;
            }

            try
            {
                var vm = new Dialogs.DateDialogViewModel()
                {
                    Title = LocalizationHelper.GetLocalized("AcceptanceDate"),
                    Message = LocalizationHelper.GetLocalized("Messages.WorkOrderWorkAccepted"),
                    InputHint = LocalizationHelper.GetLocalized("AcceptanceDate")
                };

                var result = await ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    //process
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));

                    var cnt = 0;
                    try
                    {
                        await Task.Run(async () =>
                        {
                            var selectedWorkGuids = SelectedWork.OfType<WorkOrderWorkDto>().Select(x => x.Guid).ToList();
                            // Only the update count matters. A count of 0 means nothing changed, so
                            // the grid keeps its rows and its selection.
                            cnt = await Database.Queries.SetWorkDoneAcceptanceDate(selectedWorkGuids, vm.Value, false, true);
                        });

                        if (cnt > 0)
                        {
                            LoadWork();
                        }
                    }
                    finally
                    {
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

        public bool CanWorkAccept => SelectedWorkOrder != null && SelectedWorkOrder.RecordState == Data.Models.Base.RecordStates.Active && (SelectedWork != null && SelectedWork.Count > 0);

        #endregion WorkAccept

        #region WorkDoneAccept

        /// <summary>
        /// Writes the one chosen date to both the done and acceptance dates. Because a done date is
        /// set, it also runs auto-archive and sets DoneDateSet, just as WorkDone does.
        /// </summary>
        public async void WorkDoneAccept()
        {
            if (!CanWorkDoneAccept)
            {
                return;
            }

            try
            {
                var vm = new Dialogs.DateDialogViewModel()
                {
                    Title = LocalizationHelper.GetLocalized("DoneAcceptanceDate"),
                    Message = LocalizationHelper.GetLocalized("Messages.WorkOrderWorkDoneAccepted"),
                    InputHint = LocalizationHelper.GetLocalized("DoneAcceptanceDate")
                };

                var result = await ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    //process
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));

                    var cnt = 0;
                    try
                    {
                        await Task.Run(async () =>
                        {
                            var selectedWorkGuids = SelectedWork.OfType<WorkOrderWorkDto>().Select(x => x.Guid).ToList();
                            cnt = await Database.Queries.SetWorkDoneAcceptanceDate(selectedWorkGuids, vm.Value, true, true);

                            await Database.Queries.InventoryItemAutoArchive(selectedWorkGuids);
                        });

                        if (cnt > 0)
                        {
                            LoadWork();
                            DoneDateSet = true;
                        }
                    }
                    finally
                    {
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

        public bool CanWorkDoneAccept => SelectedWorkOrder != null && SelectedWorkOrder.RecordState == Data.Models.Base.RecordStates.Active && (SelectedWork != null && SelectedWork.Count > 0);

        #endregion WorkDoneAccept

        #region WorkAdd

        /// <summary>
        /// Opens the work chooser for the project, then adds the Guids of the rows picked in the
        /// chooser to the selected order. The chooser is disposed when the using block ends, so its
        /// SelectedWork is read inside it. The info dialog reports the added count even when that
        /// count is 0.
        /// </summary>
        public async void WorkAdd()
        {
            if (!CanWorkAdd)
            {
                return;
            }

            try
            {
                using (var vm = new WorkChooserViewModel(Database, _project))
                {
                    var result = await ShowDialog(vm);
                    if (result.Type == DialogResultType.Ok)
                    {
                        //process
                        var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));

                        var wr = vm.SelectedWork.OfType<WorkOrderWorkDto>().Select(x => x.Guid).ToList();

                        var cnt = 0;
                        try
                        {
                            cnt = await SelectedWorkOrder.AddWork(wr, Database);
                        }
                        finally
                        {
                            pd.CloseDialog();
                        }

                        if (cnt > 0)
                        {
                            LoadWork();
                            WorkChanged = true;
                        }

                        await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.AddToWorkOrderSuccessfull", cnt.ToString(), SelectedWorkOrder.Number));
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
        /// Adding work needs an active order that is not locked.
        /// </summary>
        public bool CanWorkAdd => SelectedWorkOrder != null && SelectedWorkOrder.RecordState == Data.Models.Base.RecordStates.Active && !SelectedWorkOrder.Locked;

        #endregion WorkAdd

        #region WorkRemove

        /// <summary>
        /// Asks for confirmation, naming the order's number, then removes the selected rows from
        /// the order through the DTO. The grid reloads and WorkChanged becomes true only if at
        /// least one row was removed.
        /// </summary>
        public async void WorkRemove()
        {
            if (!CanWorkRemove)
            {
                return;
            }

            try
            {
                if ((await ShowConfirmDialog(LocalizationHelper.GetLocalized("Messages.Question"), LocalizationHelper.GetLocalized("Messages.WorkOrderRemoveWork", SelectedWorkOrder.Number))).Type == DialogResultType.Yes)
                {
                    //process
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));

                    try
                    {
                        var wr = SelectedWork.OfType<WorkOrderWorkDto>().Select(x => x.Guid).ToList();

                        if (await SelectedWorkOrder.RemoveWork(wr, Database) > 0)
                        {
                            LoadWork();
                            WorkChanged = true;
                        }
                    }
                    finally
                    {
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
        /// Combines the lock rule of CanWorkAdd with the need for at least one selected row.
        /// </summary>
        public bool CanWorkRemove => SelectedWorkOrder != null && SelectedWorkOrder.RecordState == Data.Models.Base.RecordStates.Active && !SelectedWorkOrder.Locked && (SelectedWork != null && SelectedWork.Count > 0);

        #endregion WorkRemove

        #region ShowInventoryItem

        /// <summary>
        /// Finds the project's tab in the main window and asks it to show the inventory item of the
        /// single selected row. This window closes only if the tab reports success. A missing tab
        /// does nothing.
        /// </summary>
        public async void ShowInventoryItem()
        {
            if (!CanShowInventoryItem)
            {
                return;
            }

            try
            {
                //Open project in new tab
                var vm = App.Program.MainWindowViewModel.FindProjectTab(_project, Database);
                if (vm != null)
                {
                    var guid = SelectedWork.Select(x => ((WorkOrderWorkDto)x).InventoryItemDto.Guid).First();

                    var result = await vm.ShowInventoryItem(guid);
                    if (result)
                    {
                        Close(null);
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
        /// Requires exactly one selected row whose inventory item is Active. LoadWork also returns
        /// work whose item is Archived, and those rows cannot be opened here. The Cast throws if
        /// the selection holds a non-work entry.
        /// </summary>
        public bool CanShowInventoryItem => SelectedWork != null && SelectedWork.Count == 1 && SelectedWork.Cast<WorkOrderWorkDto>().First().InventoryItemDto.RecordState == Data.Models.Base.RecordStates.Active;

        #endregion ShowInventoryItem

        #region ShowMap

        /// <summary>
        /// Asks the project's tab to show the whole selected order on the map, and closes this
        /// window only when that succeeds.
        /// </summary>
        public async void ShowMap()
        {
            if (!CanShowMap)
            {
                return;
            }

            try
            {
                //Open project in new tab
                var vm = App.Program.MainWindowViewModel.FindProjectTab(_project, Database);
                if (vm != null)
                {
                    var result = await vm.ShowMap(SelectedWorkOrder);
                    if (result)
                    {
                        Close(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public bool CanShowMap => SelectedWorkOrder != null && SelectedWorkOrder.RecordState == Data.Models.Base.RecordStates.Active;

        #endregion ShowMap

        #region History

        /// <summary>
        /// Opens the history of the first row's inventory item. CanHistory ensures every selected
        /// row points to that same item, so two rows on one item open that item's history once.
        /// </summary>
        public async void History()
        {
            if (!CanHistory)
            {
                return;
            }

            try
            {
                // The item's Number is passed as text for the dialog, together with its Guid.
                var item = SelectedWork.Select(x => ((WorkOrderWorkDto)x).InventoryItemDto).First();

                using (var vm = new InventoryItem.HistoryViewModel(item.Guid, item.Number.ToString(), Database, _project))
                {
                    await ShowDialog(vm);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// True when at least one row is selected and all selected rows share one inventory item
        /// Guid. One selected row always passes. Two rows on different items return false.
        /// </summary>
        public bool CanHistory
        {
            get
            {
                if (SelectedWork != null && SelectedWork.Count > 0)
                {
                    var firstGuid = SelectedWork.Select(x => ((WorkOrderWorkDto)x).InventoryItemDto.Guid).First();
                    return SelectedWork.All(x => ((WorkOrderWorkDto)x).InventoryItemDto.Guid == firstGuid);
                }

                return false;
            }
        }

        #endregion History

        #region Export

        /// <summary>
        /// The view passes its grid and a flag. If selected is true and no rows are selected,
        /// nothing happens and no file dialog appears. ExportMode.Value writes the underlying
        /// values rather than the displayed text, and the RecordState column is left out.
        /// </summary>
        public async void Export(Syncfusion.UI.Xaml.Grid.SfDataGrid grid, bool selected)
        {
            if (!CanExport)
            {
                return;
            }

            try
            {
                var dialog = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = LocalizationHelper.GetLocalized("ExcelFile") + "|*.xlsx|" + LocalizationHelper.GetLocalized("ExcelFile") + "|*.xls|" + LocalizationHelper.GetLocalized("CsvFile") + "|*.csv",
                    FileName = "Export.xlsx"
                };

                // When selected is false, the whole grid is exported, so the selection is not
                // checked.
                if (!selected || ((System.Collections.ObjectModel.ObservableCollection<object>)grid.SelectedItems).Count > 0)
                {
                    var result = dialog.ShowDialog();
                    if (result == true)
                    {
                        var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ExportingData"));
                        Syncfusion.XlsIO.ExcelEngine excelEngine = null;
                        try
                        {
                            var options = new ExcelExportingOptions()
                            {
                                ExportMode = Syncfusion.UI.Xaml.Grid.Converter.ExportMode.Value,
                                ExcludeColumns = new List<string>() { "RecordState" },
                            };
                            // The export engine is built from the grid on the calling thread, because
                            // the grid is a WPF element. Only the workbook formatting and saving move
                            // to the worker thread.
                            excelEngine = selected ? grid.ExportToExcel(grid.SelectedItems, options) : grid.ExportToExcel(grid.View, options);

                            await Task.Run(() =>
                            {
                                // Guards against an engine with no workbook or no sheet. In that case
                                // nothing is saved.
                                if (excelEngine.Excel.Workbooks.Count > 0 && excelEngine.Excel.Workbooks[0].Worksheets.Count > 0)
                                {
                                    var workbook = excelEngine.Excel.Workbooks[0];
                                    // Sets every used row to a fixed height of 15. This overrides any
                                    // height the export derived from wrapped cells.
                                    workbook.Worksheets[0].UsedRange.RowHeight = 15;

                                    // The chosen file's extension picks the format. ToLower makes
                                    // Export.CSV match too, and a CSV file is written with a semicolon
                                    // as the separator.
                                    if (Path.GetExtension(dialog.FileName).ToLower() == ".csv")
                                    {
                                        workbook.SaveAs(dialog.FileName, ";");
                                    }
                                    else
                                    {
                                        workbook.SaveAs(dialog.FileName);
                                    }
                                }
                            });
                        }
                        finally
                        {
                            excelEngine?.Dispose();
                            pd.CloseDialog();
                        }

                        await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));

                        // Opens the saved file with the program the system assigns to its
                        // extension. The check skips this step when the guard above saved nothing.
                        if (File.Exists(dialog.FileName))
                        {
                            System.Diagnostics.Process.Start(dialog.FileName);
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
        /// Depends on the loaded rows, not the selection, because an unselected export covers the
        /// whole view.
        /// </summary>
        public bool CanExport => SelectedWorkOrder != null && Work != null && Work.Count > 0;

        #endregion Export

        #region Print

        public async void WorkPrint()
        {
            if (!CanWorkPrint)
            {
                return;
            }

            try
            {
                // Passes the Guids of the selected rows, which may be an empty list, along with
                // the order to the print dialog.
                var works = SelectedWork?.Select(x => ((WorkOrderWorkDto)x).Guid).ToList();

                using (var vm = new PrintViewModel(Database, _project, SelectedWorkOrder, works))
                {
                    await ShowDialog(vm);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Printing follows the same rule as exporting: an order with at least one loaded work row.
        /// </summary>
        public bool CanWorkPrint => SelectedWorkOrder != null && Work != null && Work.Count > 0;

        #endregion Print

        #region Refresh

        /// <summary>
        /// Reloads the orders and keeps the current order selected by its Guid. If that order is
        /// gone, FirstOrDefault gives null, so no order remains selected and the work grid is
        /// emptied.
        /// </summary>
        public async Task Refresh()
        {
            await LoadWorkOrders(SelectedWorkOrder?.Guid);
        }

        /// <summary>
        /// Reloads only the selected order's work. The selection is cleared, and the default sort
        /// is added only if the view has no sort.
        /// </summary>
        public async Task WorkRefresh()
        {
            await LoadWork();
        }

        public bool CanWorkRefresh => SelectedWorkOrder != null;

        #endregion Refresh

        #region Attachments

        /// <summary>
        /// Hosts an attachments view model inside a generic content dialog. The attachments view
        /// model receives the dialog itself and is keyed by the order's Guid with the WorkOrder
        /// attachment type.
        /// </summary>
        public async void Attachments()
        {
            if (!CanAttachments)
            {
                return;
            }

            try
            {
                var cvm = new Global.Dialogs.ContentDialogViewModel()
                {
                    Title = LocalizationHelper.GetLocalized("WorkOrderAttachments", SelectedWorkOrder.Number),
                    Width = 800,
                    Height = 500
                };

                cvm.Content = new AttachmentsViewModel(cvm, Data.Models.Attachment.AttachmentTypes.WorkOrder, SelectedWorkOrder.Guid, _project, Database);

                await ShowDialog(cvm);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Attachment management needs an active order, so orders in the Archived list are
        /// excluded.
        /// </summary>
        public bool CanAttachments => SelectedWorkOrder != null && SelectedWorkOrder.RecordState == Data.Models.Base.RecordStates.Active;

        #endregion Attachments

        #region WorkAttachments

        /// <summary>
        /// Shows the attachments of the single selected work row. They are keyed by that row's Guid
        /// with the Work attachment type.
        /// </summary>
        public async void WorkAttachments()
        {
            if (!CanWorkAttachments)
            {
                return;
            }

            try
            {
                var cvm = new Global.Dialogs.ContentDialogViewModel()
                {
                    Title = LocalizationHelper.GetLocalized("WorkAttachments"),
                    Width = 800,
                    Height = 500
                };

                var work = SelectedWork.Select(x => (WorkOrderWorkDto)x).First();

                cvm.Content = new AttachmentsViewModel(cvm, Data.Models.Attachment.AttachmentTypes.Work, work.Guid, _project, Database);

                await ShowDialog(cvm);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Requires exactly one selected row, because attachments belong to a single work row.
        /// </summary>
        public bool CanWorkAttachments => SelectedWorkOrder != null && SelectedWorkOrder.RecordState == Data.Models.Base.RecordStates.Active && SelectedWork != null && SelectedWork.Count == 1;

        #endregion WorkAttachments

        #region Protected Methods

        /// <summary>
        /// Releases the global settings subscription, so the static settings object no longer keeps
        /// this view model alive. Both Syncfusion grids are disposed only when the attached window
        /// is a WorkOrderManagerView.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                Program.Settings.PropertyChanged -= Settings_PropertyChanged;

                if (_window is iSiMAN5.Views.Global.WorkOrders.WorkOrderManagerView view)
                {
                    view.WorkGrid.Dispose();
                    view.WorkOrderGrid.Dispose();
                }
            }
        }

        #endregion Protected Methods

        #region Overrides

        /// <summary>
        /// Loads the first list. Selection of the first row and the work load then follow through
        /// the property handlers.
        /// </summary>
        public async void Init()
        {
            await LoadWorkOrders();
        }

        #endregion Overrides

        #region CurrentCellBeginEdit

        /// <summary>
        /// Cancels editing only in the filter row cell of the RecordState column, whose filter
        /// options are collapsed. Data cells and the other columns' filter cells edit normally.
        /// </summary>
        public void CurrentCellBeginEdit(Syncfusion.UI.Xaml.Grid.CurrentCellBeginEditEventArgs e)
        {
            if (e.OriginalSender is Syncfusion.UI.Xaml.Grid.SfDataGrid grid)
            {
                if (Syncfusion.UI.Xaml.Grid.GridIndexResolver.IsFilterRowIndex(grid, e.RowColumnIndex.RowIndex))
                {
                    if (e.Column.MappingName == "RecordState")
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        #endregion CurrentCellBeginEdit

        #region Private Methods

        /// <summary>
        /// Builds a fresh collection on a worker thread and then assigns it. Archived mode switches
        /// the repository's record-state filter to Archived; Active mode keeps the repository's
        /// default. After loading, toSelect picks a match or null. Without it, index 0 is chosen.
        /// When the list is empty, neither selection property is touched.
        /// </summary>
        private async Task LoadWorkOrders(Guid? toSelect = null)
        {
            try
            {
                Loading = true;

                var workOrderDtos = new System.Collections.ObjectModel.ObservableCollection<WorkOrderDto>();
                using (var repo = GetRepository())
                {
                    if (DisplayMode == DisplayModes.Archived)
                    {
                        repo.Context.RecordStateFilterValue = Data.Models.Base.RecordStates.Archived;
                    }

                    // The collection is filled off the UI thread and assigned to the bound
                    // property only afterwards, so the grid never sees it while it grows.
                    await Task.Run(async () =>
                    {
                        var list = await repo.GetQueryable<WorkOrder>()
                               .Where(x => x.ProjectGuid == _project.Guid)
                               .ToListAsync();

                        foreach (var item in list)
                        {
                            workOrderDtos.Add(new WorkOrderDto(item, _project));
                        }
                    });
                }

                WorkOrders = workOrderDtos;

                if (WorkOrders.Count > 0)
                {
                    if (toSelect != null)
                    {
                        SelectedWorkOrder = WorkOrders.Where(x => x.Guid == toSelect.Value).FirstOrDefault();
                    }
                    else
                    {
                        SelectedWorkOrderIndex = 0;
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
                Loading = false;
            }
        }

        /// <summary>
        /// Loads the selected order's work into a new collection and clears the selection before
        /// swapping it in. With no selected order, the grid is emptied. LoadingWork brackets the
        /// whole load.
        /// </summary>
        private async Task LoadWork()
        {
            try
            {
                if (SelectedWorkOrder != null)
                {
                    LoadingWork = true;

                    var workDtos = new System.Collections.ObjectModel.ObservableCollection<WorkOrderWorkDto>();
                    using (var repo = GetRepository())
                    {
                        await Task.Run(async () =>
                        {
                            //preload levels
                            await repo.GetQueryable<Data.Models.Level>().Where(x => x.LevelSettings.ProjectSettingsGuid == _project.Guid).ToListAsync();
                            // With the repository's own state filter off, the explicit conditions
                            // below alone decide which rows appear. Work must be Active or
                            // ParentRemoved. Its inventory item must be Active or
                            // Archived.
                            repo.Context.RecordStateFilterEnabled = false;
                            var list = await repo.GetQueryable<Work>()
                                .Include(x => x.InventoryItem).Where(x => x.WorkOrderGuid == SelectedWorkOrder.Guid && (x.RecordState == Data.Models.Base.RecordStates.Active || x.RecordState == Data.Models.Base.RecordStates.ParentRemoved) //remove archived records
                                                        && (x.InventoryItem.RecordState == Data.Models.Base.RecordStates.Active || x.InventoryItem.RecordState == Data.Models.Base.RecordStates.Archived)) //remove ignored records
                            .ToListAsync();

                            foreach (var item in list)
                            {
                                workDtos.Add(new WorkOrderWorkDto(item, _project));
                            }
                        });
                    }
                    // Clearing the selection first keeps rows from the previous order out of
                    // SelectedWork. The Clear also fires the CollectionChanged notifications that
                    // update the selection-based buttons.
                    SelectedWork.Clear();
                    Work = workDtos;
                    // The default sort is added once. When the user has already sorted the view,
                    // the count is not zero and their sort is kept.
                    if (WorkView != null && _workSortColumns != null && WorkView.SortDescriptions.Count == 0)
                    {
                        foreach (var column in _workSortColumns)
                        {
                            WorkView.SortDescriptions.Add(new SortDescription(column, ListSortDirection.Ascending));
                        }
                    }
                }
                else
                {
                    SelectedWork.Clear();
                    Work = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
            finally
            {
                LoadingWork = false;
            }
        }

        /// <summary>
        /// Column order is: selector, state, one column per level, inventory number, then the rest.
        /// Skip(2) therefore collects the level and number columns as default sort keys. For
        /// example, with levels A and B the sort keys are Levels[guid of A], Levels[guid of B] and
        /// InventoryItemDto.Number.
        /// </summary>
        private void InitWorkColumns()
        {
            var columns = new List<Syncfusion.UI.Xaml.Grid.GridColumn>();

            //Checkbox
            columns.Add(new Syncfusion.UI.Xaml.Grid.GridCheckBoxSelectorColumn()
            {
                MappingName = "SelectorColumn",
                Width = 32
            });

            //state
            columns.Add(new Syncfusion.UI.Xaml.Grid.GridTemplateColumn()
            {
                AllowResizing = false,
                AllowSorting = false,
                AllowGrouping = false,
                AllowDragging = false,
                Width = 20,
                CellTemplate = (DataTemplate)_window.Resources["StateColumnTemplate"],
                MappingName = "RecordState",
                HeaderText = string.Empty,
                FilterRowOptionsVisibility = Visibility.Collapsed,
            });

            //columns
            _workSortColumns = new List<string>();

            // Each level column binds to the DTO's Levels indexer by the level's Guid, so the
            // header shows the level name while the lookup key stays stable.
            var levels = _project.LevelSettings;
            foreach (var level in levels)
            {
                columns.Add(new Syncfusion.UI.Xaml.Grid.GridTextColumn()
                {
                    HeaderText = level.Name,
                    MappingName = $"Levels[{level.Guid.ToString()}]",
                    UseBindingValue = true,
                    TextWrapping = TextWrapping.Wrap,
                    ImmediateUpdateColumnFilter = true
                });
            }

            columns.Add(new Syncfusion.UI.Xaml.Grid.GridNumericColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("Nr"),
                MappingName = $"InventoryItemDto.Number",
                NumberDecimalDigits = 0,
                ImmediateUpdateColumnFilter = true
            });

            //grouping and sorting columns except selector and RecordState
            foreach (var col in columns.Skip(2))
            {
                // Only columns added up to this point become sort keys. Columns added below still
                // sort on click but are not part of the default order.
                _workSortColumns.Add(col.MappingName);
            }

            columns.Add(new Syncfusion.UI.Xaml.Grid.GridTextColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("Tag"),
                MappingName = $"InventoryItemDto.Tag",
                ImmediateUpdateColumnFilter = true
            });

            columns.Add(new Syncfusion.UI.Xaml.Grid.GridNumericColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("Costs"),
                MappingName = $"Cost",
                NumberDecimalDigits = 0,
                ImmediateUpdateColumnFilter = true
            });

            columns.Add(new Syncfusion.UI.Xaml.Grid.GridNumericColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("Quantity"),
                MappingName = $"Quantity",
                ImmediateUpdateColumnFilter = true
            });

            columns.Add(new Syncfusion.UI.Xaml.Grid.GridDateTimeColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("OrderedDate"),
                MappingName = "CreatedDate",
                Pattern = Syncfusion.Windows.Shared.DateTimePattern.ShortDate,
                AllowNullValue = true,
                ImmediateUpdateColumnFilter = true
            });

            columns.Add(new Syncfusion.UI.Xaml.Grid.GridDateTimeColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("DoneDate"),
                MappingName = "DoneDate",
                Pattern = Syncfusion.Windows.Shared.DateTimePattern.ShortDate,
                AllowNullValue = true,
                ImmediateUpdateColumnFilter = true
            });

            columns.Add(new Syncfusion.UI.Xaml.Grid.GridDateTimeColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("AcceptanceDate"),
                MappingName = "AcceptanceDate",
                Pattern = Syncfusion.Windows.Shared.DateTimePattern.ShortDate,
                AllowNullValue = true,
                ImmediateUpdateColumnFilter = true
            });

            columns.Add(new Syncfusion.UI.Xaml.Grid.GridTextColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("Priority"),
                MappingName = $"PriorityDto.Code",
                ImmediateUpdateColumnFilter = true,
                FilterRowEditorType = "MultiSelectComboBox"
            });

            columns.Add(new Syncfusion.UI.Xaml.Grid.GridTextColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("Technology"),
                MappingName = "TechnologyDto.DisplayText",
                TextWrapping = TextWrapping.Wrap,
                ImmediateUpdateColumnFilter = true,
                FilterRowEditorType = "MultiSelectComboBox"
            });

            // Placed directly after the technology display column. That is the same position
            // SetLongTechnologyDescriptionColumn inserts it at later.
            if (Program.Settings.WorkOrderManagerLongTechnologyDescription)
            {
                columns.Add(_technologyLongDescriptionColumn);
            }

            columns.Add(new Syncfusion.UI.Xaml.Grid.GridTextColumn()
            {
                HeaderText = LocalizationHelper.GetLocalized("Comments"),
                MappingName = "Comments",
                TextWrapping = TextWrapping.Wrap,
                ImmediateUpdateColumnFilter = true
            });

            WorkColumns = columns.ToObservableCollection();
        }

        /// <summary>
        /// Reacts only to the long description setting. Other settings changes are ignored.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Program.Settings.WorkOrderManagerLongTechnologyDescription))
            {
                SetLongTechnologyDescriptionColumn();
            }
        }

        /// <summary>
        /// Adds the shared column right after the technology display column, or removes it, to
        /// match the setting. Contains keeps it from being added twice. If the technology column
        /// cannot be found, nothing is inserted. The view is refreshed after each change so the
        /// rows pick up the new layout.
        /// </summary>
        private void SetLongTechnologyDescriptionColumn()
        {
            if (Program.Settings.WorkOrderManagerLongTechnologyDescription == true)
            {
                if (!WorkColumns.Contains(_technologyLongDescriptionColumn))
                {
                    var found = WorkColumns.Where(x => x.MappingName == "TechnologyDto.DisplayText").FirstOrDefault();
                    if (found != null)
                    {
                        Int32 index = WorkColumns.IndexOf(found);
                        WorkColumns.Insert(index + 1, _technologyLongDescriptionColumn);
                        WorkView.Refresh();
                    }
                }
            }
            else
            {
                if (WorkColumns.Contains(_technologyLongDescriptionColumn))
                {
                    WorkColumns.Remove(_technologyLongDescriptionColumn);
                    WorkView.Refresh();
                }
            }
        }

        #endregion Private Methods

    }
}
