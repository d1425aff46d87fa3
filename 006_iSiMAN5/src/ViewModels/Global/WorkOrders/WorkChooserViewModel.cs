/*
 * Backs a dialog that lets the user pick one or more unfinished work items of a project that are
 * not yet assigned to any work order. The constructor builds the grid columns and records which of
 * them to sort by. Once a collection view is assigned to WorkView, those sorts are applied to it.
 * Init loads the items from the database off the UI thread, and Ok closes the dialog and returns
 * the current selection, which CanOk requires to be non-empty.
 */
using System;
using System.Collections.Generic;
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
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.Global.WorkOrders
{
    internal class WorkChooserViewModel : DialogViewModelBase, IViewAware
    {
        private ObservableCollection<WorkOrderWorkDto> _work;
        /// <summary>
        /// Created up front because the constructor subscribes to its CollectionChanged event,
        /// which keeps SelectedWorkCount and CanOk current as rows are checked or unchecked.
        /// </summary>
        private ObservableCollection<object> _selectedWork = new ObservableCollection<object>();
        private readonly ProjectDto _project;
        private ObservableCollection<GridColumn> _workColumns;
        /// <summary>
        /// Mapping names of the level columns followed by the number column, filled by
        /// InitWorkColumns and applied as ascending sorts whenever WorkView is set.
        /// </summary>
        private List<string> _workSortColumns;
        private ICollectionViewAdv _workView;
        protected WorkChooserView _view;

        public WorkChooserViewModel(IDatabase database, ProjectDto project) : base(database)
        {
            Title = LocalizationHelper.GetLocalized("SelectWork");
            _project = project;

            // Must run after _project is assigned, since the level columns are built from the
            // project's level settings.
            InitWorkColumns();

            // Each time a different non-null WorkView is assigned, ascending sorts are added in
            // the order of _workSortColumns. The first level is therefore the primary sort key and
            // the item number the last tie-breaker.
            PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(WorkView) && WorkView != null)
                {
                    foreach (var workSortColumn in _workSortColumns)
                    {
                        WorkView.SortDescriptions.Add(new System.ComponentModel.SortDescription(workSortColumn,
                            System.ComponentModel.ListSortDirection.Ascending));
                    }
                }
            };

            SelectedWork.CollectionChanged += (o, e) =>
            {
                OnPropertyChanged(nameof(SelectedWorkCount));
                OnPropertyChanged(nameof(CanOk));
            };
        }

        //*** PROPERTIES *************************************************
        public ObservableCollection<WorkOrderWorkDto> Work
        {
            get => _work;
            set
            {
                if (Equals(_work, value)) return;
                _work = value;
                OnPropertyChanged(nameof(Work));
            }
        }

        public ObservableCollection<object> SelectedWork
        {
            get => _selectedWork;
            set
            {
                if (Equals(_selectedWork, value))
                    return;
                _selectedWork = value;
                OnPropertyChanged(nameof(SelectedWorkCount));
                OnPropertyChanged(nameof(CanOk));
                OnPropertyChanged(nameof(SelectedWork));
            }
        }

        public int SelectedWorkCount => SelectedWork.Count;

        public ObservableCollection<GridColumn> WorkColumns
        {
            get => _workColumns;
            set
            {
                if (Equals(_workColumns, value))
                    return;
                _workColumns = value;
                OnPropertyChanged(nameof(WorkColumns));
            }
        }

        public ICollectionViewAdv WorkView
        {
            get => _workView;
            set
            {
                if (Equals(_workView, value))
                    return;
                _workView = value;
                OnPropertyChanged(nameof(WorkView));
            }
        }

        //*** VIEW MANAGEMENT ***************************************
        public void AttachView(object view, object context = null)
        {
            // Only a WorkChooserView is kept; any other view type leaves _view null and raises no
            // ViewAttached event.
            _view = view as WorkChooserView;
            if (_view != null)
                ViewAttached?.Invoke(this, new ViewAttachedEventArgs {View = view, Context = context});
        }

        public object GetView(object context = null)
        {
            return _view;
        }

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        public void Ok()
        {
            // Guards against calls while nothing is selected; the dialog result carries the
            // SelectedWork collection itself as its data.
            if (CanOk)
            {
                Controller.CloseDialog(new DialogResult
                {
                    Type = DialogResultType.Ok,
                    Data = SelectedWork
                });
            }
        }

        public bool CanOk => SelectedWorkCount > 0;

        /// <summary>
        /// async void so it can be started without awaiting; failures inside LoadWork are logged
        /// and shown there rather than passed back here.
        /// </summary>
        public async void Init()
        {
            await LoadWork();
        }

        private void InitWorkColumns()
        {
            // The checkbox selector column comes first and is left out of sorting by the Skip(1)
            // below.
            var columns = new List<GridColumn>
            {
                new GridCheckBoxSelectorColumn {MappingName = "SelectorColumn", Width = 32}
            };
            _workSortColumns = new List<string>();
            // One text column per level setting, in the project's order, bound through the row's
            // Levels indexer keyed by that setting's Guid.
            foreach (var levelSetting in _project.LevelSettings)
                columns.Add(new GridTextColumn
                {
                    HeaderText = levelSetting.Name,
                    MappingName = $"Levels[{levelSetting.Guid}]",
                    UseBindingValue = true,
                    ImmediateUpdateColumnFilter = true
                });

            columns.Add(new GridNumericColumn
            {
                HeaderText = LocalizationHelper.GetLocalized("Nr"),
                MappingName = "InventoryItemDto.Number",
                NumberDecimalDigits = 0,
                ImmediateUpdateColumnFilter = true,
                Width = 60
            });
            // Taken before Tag and the later columns are added, so only the level columns and the
            // number column become sort keys. With two level settings g1 and g2, the sort order is
            // Levels[g1], Levels[g2], InventoryItemDto.Number.
            foreach (var column in columns.Skip(1))
                _workSortColumns.Add(column.MappingName);

            columns.Add(new GridTextColumn
            {
                HeaderText = LocalizationHelper.GetLocalized("Tag"),
                MappingName = "InventoryItemDto.Tag",
                ImmediateUpdateColumnFilter = true,
                Width = 85
            });
            columns.Add(new GridDateTimeColumn
            {
                HeaderText = LocalizationHelper.GetLocalized("OrderedDate"),
                MappingName = "CreatedDate",
                Pattern = Syncfusion.Windows.Shared.DateTimePattern.LongDate,
                AllowNullValue = true,
                ImmediateUpdateColumnFilter = true
            });
            columns.Add(new GridTextColumn
            {
                HeaderText = LocalizationHelper.GetLocalized("Priority"),
                MappingName = "PriorityDto.Code",
                FilterRowEditorType = "MultiSelectComboBox",
                ImmediateUpdateColumnFilter = true,
                Width = 85
            });
            columns.Add(new GridTextColumn
            {
                HeaderText = LocalizationHelper.GetLocalized("Technology"),
                MappingName = "TechnologyDto.DisplayText",
                FilterRowEditorType = "MultiSelectExcept",
                ImmediateUpdateColumnFilter = true,
                FilterRowOptionsVisibility = System.Windows.Visibility.Collapsed,
                Width = 350
            });

            WorkColumns = columns.ToObservableCollection();
        }

        private async Task LoadWork()
        {
            try
            {
                Loading = true;

                // Filled inside Task.Run and only then assigned to Work, so nothing bound to Work
                // observes it while it is built off the UI thread.
                var workDtos = new ObservableCollection<WorkOrderWorkDto>();
                using (var repo = GetRepository())
                {
                    await Task.Run(async () =>
                    {
                        var levels = await repo.GetQueryable<Data.Models.Level>()
                            .Where(x => x.LevelSettings.ProjectSettingsGuid == _project.Guid)
                            .ToListAsync();
                        // Selects work that is in no work order, has no done date, and whose
                        // inventory item belongs to this project. Include loads each row's
                        // inventory item in the same query.
                        var work = await repo.GetQueryable<Data.Models.Work>()
                            .Where(x => x.WorkOrderGuid == null && x.DoneDate == null && x.InventoryItem.ProjectGuid == _project.Guid)
                            .Include(x => x.InventoryItem)
                            .ToListAsync();
                        foreach (var w in work)
                            workDtos.Add(new WorkOrderWorkDto(w, _project));
                    });
                }

                // Clearing first keeps SelectedWork from holding rows of the previous list once
                // Work is replaced. It also refreshes SelectedWorkCount and CanOk through the
                // CollectionChanged handler.
                SelectedWork.Clear();
                Work = workDtos;

                Loading = false;
            }
            catch (Exception e)
            {
                // Errors are logged and reported in an error dialog instead of propagating out of
                // Init.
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
                _view?.WorkGrid.Dispose();
        }
    }
}
