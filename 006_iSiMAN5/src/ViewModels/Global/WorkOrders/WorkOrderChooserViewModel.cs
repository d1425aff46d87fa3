/*
 * Backs a dialog for picking a single unlocked work order of a project, with the option to create
 * a new one on the spot. Init loads the project's unlocked orders. New opens the edit dialog and,
 * if it is confirmed, reloads the list and preselects the new order by its Guid. Ok closes the
 * dialog and returns the selected order, which CanOk requires to be set.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.Views.Global.WorkOrders;

namespace iSiMAN5.ViewModels.Global.WorkOrders
{
    internal class WorkOrderChooserViewModel : DialogViewModelBase, IViewAware
    {
        private readonly ProjectDto _project;
        private ObservableCollection<WorkOrderDto> _workOrders;
        private WorkOrderDto _selectedWorkOrder;
        protected WorkOrderChooserView _view;

        public WorkOrderChooserViewModel(IDatabase database, ProjectDto project) : base(database)
        {
            // Title is filled from the localized "SelectWorkOrder" entry through
            // LocalizationHelper instead of being assigned directly.
            LocalizationHelper.Localize(this, "SelectWorkOrder", nameof(Title));
            _project = project;
        }

        //*** PROPERTIES *************************************************
        public ObservableCollection<WorkOrderDto> WorkOrders
        {
            get => _workOrders;
            set
            {
                if (Equals(WorkOrders, value)) return;
                _workOrders = value;
                OnPropertyChanged(nameof(WorkOrders));
            }
        }

        public WorkOrderDto SelectedWorkOrder
        {
            get => _selectedWorkOrder;
            set
            {
                if (Equals(_selectedWorkOrder, value))
                    return;
                _selectedWorkOrder = value;
                // CanOk is raised together with the selection, so the OK command is re-evaluated
                // on every change, including a change to null.
                OnPropertyChanged(nameof(CanOk));
                OnPropertyChanged(nameof(SelectedWorkOrder));
            }
        }

        //*** VIEW MANAGEMENT ***************************************
        public void AttachView(object view, object context = null)
        {
            // Only a WorkOrderChooserView is kept; any other view type leaves _view null and
            // raises no ViewAttached event.
            _view = view as WorkOrderChooserView;
            if (_view != null)
                ViewAttached?.Invoke(this, new ViewAttachedEventArgs {View = view, Context = context});
        }

        public object GetView(object context = null)
        {
            return _view;
        }

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        /// <summary>
        /// Reloads only when the edit dialog ends with Ok; cancelling leaves the list and selection
        /// untouched. Exceptions from either dialog or the reload are logged and shown here, since
        /// an async void method cannot hand them to a caller.
        /// </summary>
        public async void New()
        {
            try
            {
                var vm = new WorkOrderEditViewModel(Database, _project);
                var result = await ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    await LoadWorkOrders(vm.WorkOrder.Guid);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        public void Ok()
        {
            if (CanOk)
            {
                Controller.CloseDialog(new DialogResult
                {
                    Type = DialogResultType.Ok,
                    Data = SelectedWorkOrder
                });
            }
        }

        /// <summary>
        /// True only while an order is selected; a failed lookup after a reload sets the selection
        /// to null and disables OK.
        /// </summary>
        public bool CanOk => SelectedWorkOrder != null;

        public async void Init()
        {
            await LoadWorkOrders();
        }

        /// <summary>
        /// toSelect names the order to select after reloading; without it, SelectedWorkOrder is not
        /// reassigned.
        /// </summary>
        private async Task LoadWorkOrders(Guid? toSelect = null)
        {
            try
            {
                Loading = true;

                var workOrderDtos = new ObservableCollection<WorkOrderDto>();
                using (var repo = GetRepository())
                {
                    await Task.Run(async () =>
                    {
                        // Only orders of this project that are not locked are listed, so a locked
                        // order can never be chosen here.
                        var workOrders = await repo.GetQueryable<Data.Models.WorkOrder>()
                            .Where(x => x.ProjectGuid == _project.Guid && !x.Locked)
                            .ToListAsync();
                        foreach (var w in workOrders)
                            workOrderDtos.Add(new WorkOrderDto(w, _project));
                    });
                }

                WorkOrders = workOrderDtos;

                Loading = false;

                // FirstOrDefault yields null when the requested order is not in the reloaded list,
                // for example because it is locked, and that clears the selection.
                if (WorkOrders.Count > 0 && toSelect != null)
                {
                    SelectedWorkOrder = WorkOrders.Where(x => x.Guid == toSelect.Value).FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                Loading = false;
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Base disposal runs first, then the attached view's grid is disposed; with no view
        /// attached, only the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
                _view?.WorkOrderGrid.Dispose();
        }
    }
}
