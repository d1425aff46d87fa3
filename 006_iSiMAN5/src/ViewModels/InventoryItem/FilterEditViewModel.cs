/*
 * Edits an inventory item Filter in place. Init loads priorities and technologies from the
 * project's lookup tables and the project's work orders from the database, then LoadFilter copies
 * the current filter state into bindable properties and check lists. Apply runs UpdateFilter to
 * write those properties back into the same Filter object before closing with Ok, while
 * RemoveFilters resets the Filter to defaults instead. The three check lists stay null until Init
 * has filled them, so LoadFilter and the check-all commands depend on it. ChooseQuery keeps a
 * saved query only if its dry run succeeds and its SQL carries the inventory item key alias.
 */
using iSiMAN5.App;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.App.Model.Queries;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Queries;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.InventoryItem
{
    class FilterEditViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Shared with the caller. Dialog edits reach it only through UpdateFilter or SetDefaults,
        /// and the caller sees them once the dialog closes.
        /// </summary>
        private readonly Filter _filter;
        private readonly ProjectDto _project;
        private string inspectionCycleFilterString;
        private bool noLocationFilter;
        private Filter.TreeWorkStates treeWorkFilterState;
        private int workOrderSelectionIndex;
        private List<ListBoxTextItem<Guid>> workOrders;
        private Filter.Operators priorityTechnologyOperator;
        private int prioritySelectionIndex;
        private List<ListBoxTextItem<Guid>> priorities;
        private int technologySelectionIndex;
        private List<ListBoxTextItem<Guid>> technologies;
        private QueryResult queryFilter;
        private bool tree;
        private bool treeGroup;
        private bool shrub;
        private bool shrubGroup;
        /// <summary>
        /// Starts at the localized "Disabled" label because QueryFilter starts null, which matches
        /// what the PropertyChanged handler sets for a cleared query.
        /// </summary>
        private string queryFilterState = LocalizationHelper.GetLocalized("Disabled");

        public FilterEditViewModel(IDatabase database, Filter filter, ProjectDto project) : base(database)
        {
            Title = LocalizationHelper.GetLocalized("FilterSetup");
            _filter = filter;
            _project = project;
            // The handler passes IsValid changes on to CanApply. It also keeps the
            // QueryFilterState label in step with QueryFilter: the chosen query's name, or the
            // "Disabled" label once the query is cleared.
            PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == nameof(IsValid))
                {
                    OnPropertyChanged("CanApply");
                }

                if (args.PropertyName == nameof(QueryFilter))
                {
                    if (QueryFilter != null)
                    {
                        QueryFilterState = QueryFilter.QueryDto.Name;
                    }
                    else
                    {
                        QueryFilterState = LocalizationHelper.GetLocalized("Disabled");
                    }
                }
            };
        }

        /// <summary>
        /// Text behind InspectionCycleFilter, checked by the Int rule. The numeric view is notified
        /// as well because it is derived from this text.
        /// </summary>
        [Int]
        public string InspectionCycleFilterString
        {
            get { return inspectionCycleFilterString; }
            set
            {
                if (string.Equals(inspectionCycleFilterString, value)) return;
                inspectionCycleFilterString = value;

                OnPropertyChanged(nameof(InspectionCycleFilter));
                OnPropertyChanged(nameof(InspectionCycleFilterString));
            }
        }

        public int? InspectionCycleFilter
        {
            get
            {
                // Returns null for empty or unparsable text, so "12" gives 12, while "" or "x"
                // gives no cycle filter.
                return InspectionCycleFilterString.TryConvert<int?>(null);
            }
            set
            {
                if (InspectionCycleFilter == value) return;

                // Stores the number as text so both views share one backing field; a null value
                // clears the text.
                InspectionCycleFilterString = value?.ToString();
                OnPropertyChanged(nameof(InspectionCycleFilter));
            }
        }

        public bool NoLocationFilter
        {
            get { return noLocationFilter; }
            set
            {
                if (noLocationFilter == value) return;
                noLocationFilter = value;
                OnPropertyChanged(nameof(NoLocationFilter));
            }
        }

        public Filter.TreeWorkStates TreeWorkFilterState
        {
            get { return treeWorkFilterState; }
            set
            {
                if (treeWorkFilterState == value) return;
                treeWorkFilterState = value;
                OnPropertyChanged(nameof(TreeWorkFilterStateIndex));
                OnPropertyChanged(nameof(TreeWorkFilterState));
            }
        }

        /// <summary>
        /// Integer view of TreeWorkFilterState for index-based bindings. The int is cast straight
        /// to the enum, so index n selects the member whose value is n.
        /// </summary>
        public int TreeWorkFilterStateIndex
        {
            get { return (int)TreeWorkFilterState; }
            set
            {
                if (TreeWorkFilterStateIndex == value) return;
                TreeWorkFilterState = (Filter.TreeWorkStates) value;
                OnPropertyChanged(nameof(TreeWorkFilterStateIndex));
            }
        }

        /// <summary>
        /// 0 means no work order filter, 1 means only items without a work order, and 2 means the
        /// checked entries of WorkOrders. LoadFilter and UpdateFilter both follow this mapping.
        /// </summary>
        public int WorkOrderSelectionIndex
        {
            get { return workOrderSelectionIndex; }
            set
            {
                if (workOrderSelectionIndex == value) return;
                workOrderSelectionIndex = value;
                OnPropertyChanged(nameof(WorkOrderSelectionIndex));
            }
        }

        public List<ListBoxTextItem<Guid>> WorkOrders
        {
            get { return workOrders;}
            private set
            {
                if (Equals(WorkOrders, value)) return;
                workOrders = value;
                OnPropertyChanged(nameof(WorkOrders));
            }
        }

        public Filter.Operators PriorityTechnologyOperator
        {
            get { return priorityTechnologyOperator; }
            set
            {
                if (priorityTechnologyOperator == value) return;
                priorityTechnologyOperator = value;
                OnPropertyChanged(nameof(PriorityTechnologyOperatorIndex));
                OnPropertyChanged(nameof(PriorityTechnologyOperator));
            }
        }

        /// <summary>
        /// Same int-to-enum pairing as TreeWorkFilterStateIndex, applied to
        /// PriorityTechnologyOperator.
        /// </summary>
        public int PriorityTechnologyOperatorIndex
        {
            get { return (int)PriorityTechnologyOperator; }
            set
            {
                if (PriorityTechnologyOperatorIndex == value) return;
                PriorityTechnologyOperator = (Filter.Operators) value;
                OnPropertyChanged(nameof(PriorityTechnologyOperatorIndex));
            }
        }

        /// <summary>
        /// 0 means no priority filter and 1 means only the checked Priorities.
        /// TechnologySelectionIndex uses the same two values for Technologies.
        /// </summary>
        public int PrioritySelectionIndex
        {
            get { return prioritySelectionIndex; }
            set
            {
                if (prioritySelectionIndex == value) return;
                prioritySelectionIndex = value;
                OnPropertyChanged(nameof(PrioritySelectionIndex));
            }
        }

        public List<ListBoxTextItem<Guid>> Priorities
        {
            get { return priorities; }
            private set
            {
                if (Equals(Priorities, value)) return;
                priorities = value;
                OnPropertyChanged(nameof(Priorities));
            }
        }

        public int TechnologySelectionIndex
        {
            get { return technologySelectionIndex; }
            set
            {
                if (technologySelectionIndex == value) return;
                technologySelectionIndex = value;
                OnPropertyChanged(nameof(TechnologySelectionIndex));
            }
        }

        public List<ListBoxTextItem<Guid>> Technologies
        {
            get { return technologies; }
            private set
            {
                if (Equals(Technologies, value)) return;
                technologies = value;
                OnPropertyChanged(nameof(Technologies));
            }
        }

        /// <summary>
        /// Dry run result of the chosen saved query, or null when no query filter applies.
        /// </summary>
        public QueryResult QueryFilter
        {
            get { return queryFilter; }
            set
            {
                if (Equals(queryFilter, value)) return;
                queryFilter = value;
                OnPropertyChanged(nameof(QueryFilter));
            }
        }

        public string QueryFilterState
        {
            get { return queryFilterState; }
            set
            {
                if (string.Equals(queryFilterState, value)) return;
                queryFilterState = value;
                OnPropertyChanged(nameof(QueryFilterState));
            }
        }

        public bool Tree
        {
            get { return tree; }
            set
            {
                if (tree == value) return;
                tree = value;
                OnPropertyChanged(nameof(Tree));
            }
        }

        public bool TreeGroup
        {
            get { return treeGroup; }
            set
            {
                if (treeGroup == value) return;
                treeGroup = value;
                OnPropertyChanged(nameof(TreeGroup));
            }
        }

        public bool Shrub
        {
            get { return shrub; }
            set
            {
                if (shrub == value) return;
                shrub = value;
                OnPropertyChanged(nameof(Shrub));
            }
        }

        public bool ShrubGroup
        {
            get { return shrubGroup; }
            set
            {
                if (shrubGroup == value) return;
                shrubGroup = value;
                OnPropertyChanged(nameof(ShrubGroup));
            }
        }

        /// <summary>
        /// Writes the dialog state back only while validation passes. Otherwise the call does
        /// nothing and the dialog stays open.
        /// </summary>
        public void Apply()
        {
            if (CanApply)
            {
                UpdateFilter();
                Controller.CloseDialog(new DialogResult
                {
                    Type = DialogResultType.Ok
                });
            }
        }

        public bool CanApply => IsValid;

        /// <summary>
        /// Resets the shared Filter and closes with Ok without running UpdateFilter, so any edits
        /// made in the dialog are dropped.
        /// </summary>
        public void RemoveFilters()
        {
            _filter.SetDefaults();
            Controller.CloseDialog(new DialogResult
            {
                Type = DialogResultType.Ok
            });
        }

        /// <summary>
        /// The check-all and uncheck-all commands need Init to have built the lists first, since
        /// the lists are null before that.
        /// </summary>
        public void CheckAllWorkOrders()
        {
            WorkOrders.ForEach(x => x.IsChecked = true);
        }

        public void UncheckAllWorkOrders()
        {
            WorkOrders.ForEach(x => x.IsChecked = false);
        }

        public void CheckAllPriorities()
        {
            Priorities.ForEach(x => x.IsChecked = true);
        }

        public void UncheckAllPriorities()
        {
            Priorities.ForEach(x => x.IsChecked = false);
        }

        /// <summary>
        /// Clears every box first, so entries whose text begins with "111" end up unchecked even if
        /// they were checked before. All other entries are then checked.
        /// </summary>
        public void CheckAllTechnologies()
        {
            UncheckAllTechnologies();
            Technologies.Where(x => !x.Text.StartsWith("111")).ForEach(x => x.IsChecked = true);
        }

        public void UncheckAllTechnologies()
        {
            Technologies.ForEach(x => x.IsChecked = false);
        }

        public async void ChooseQuery()
        {
            // The third argument opens the query manager on this project in a mode that returns
            // the selection. The using block disposes it only after the dry run, which still calls
            // it.
            using (var vm = new QueryManagerViewModel(Database, _project, true))
            {
                var result = await ShowDialog(vm);
                // Runs on every close of the query manager, so a cancelled choice also leaves no
                // query filter.
                RemoveQueryFilter();
                if (result.Type == DialogResultType.Ok)
                {
                    if (result.Data is QueryDto selected)
                    {
                        var queryResult = await vm.DryRun(selected, this);
                        if (queryResult != null && queryResult.Success)
                        {
                            // A query whose SQL lacks the inventory item key alias is rejected:
                            // the error is shown and QueryFilter stays null.
                            if (!queryResult.Sql.Contains(QueryManagerService.INVENTORY_ITEM_GUID_ALIAS))
                            {
                                await ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.WrongQueryFilter"));
                                return;
                            }
                            QueryFilter = queryResult;
                        }
                    }
                }   
            }
        }

        public void RemoveQueryFilter()
        {
            QueryFilter = null;
        }

        /// <summary>
        /// Declared async void, so failures are caught here, logged and shown. Validate runs in
        /// finally so that CanApply reflects the state even after an error.
        /// </summary>
        public async void Init()
        {
            try
            {
                Priorities = _project.GetLookuptableData<PriorityDto>().Select(x => new ListBoxTextItem<Guid>
                {
                    Value = x.Guid,
                    Text = x.DisplayText
                }).ToList();

                Technologies = _project.GetLookuptableData<TechnologyDto>().Select(x => new ListBoxTextItem<Guid>
                {
                    Value = x.Guid,
                    Text = x.DisplayText
                }).ToList();

                // Work orders are limited to this project and ordered by Number, which is also the
                // text shown for each entry.
                using (var repo = Database.GetRepository())
                {
                    var workOrders = await repo.GetQueryable<WorkOrder>().Where(x => x.ProjectGuid == _project.Guid).OrderBy(x => x.Number).ToListAsync();
                    WorkOrders = workOrders.Select(x => new ListBoxTextItem<Guid>
                    {
                        Value = x.Guid,
                        Text = x.Number
                    }).ToList();
                }

                // Must run after the three lists are built, because it checks entries in them.
                LoadFilter();
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
            finally
            {
                Validate();
            }
        }

        private void LoadFilter()
        {
            // Plain values come over through MapTo. The query filter and the three list filters
            // are set by hand below.
            _filter.MapTo(this);
            QueryFilter = _filter.QueryFilter;

            // NoWorkOrder takes precedence over a work order list. Example: a filter holding guids
            // A and B gives index 2 with the entries for A and B checked. Guids that are not among
            // this project's work orders are ignored.
            if (_filter.NoWorkOrder)
            {
                WorkOrderSelectionIndex = 1;
            }
            else if (_filter.WorkOrderFilter == null)
            {
                WorkOrderSelectionIndex = 0;
            }
            else
            {
                WorkOrderSelectionIndex = 2;
                WorkOrders.Where(x => _filter.WorkOrderFilter.Contains(x.Value)).ForEach(x => x.IsChecked = true);
            }

            if (_filter.PriorityFilter == null)
            {
                PrioritySelectionIndex = 0;
            }
            else
            {
                PrioritySelectionIndex = 1;
                Priorities.Where(x => _filter.PriorityFilter.Contains(x.Value)).ForEach(x => x.IsChecked = true);
            }

            if (_filter.TechnologyFilter == null)
            {
                TechnologySelectionIndex = 0;
            }
            else
            {
                TechnologySelectionIndex = 1;
                Technologies.Where(x => _filter.TechnologyFilter.Contains(x.Value)).ForEach(x => x.IsChecked = true);
            }
        }

        /// <summary>
        /// Reverse of LoadFilter. Selection index 2 with no box checked yields an empty list, not
        /// null, and this differs from index 0.
        /// </summary>
        private void UpdateFilter()
        {
            this.MapTo(_filter);
            _filter.QueryFilter = QueryFilter;

            if (WorkOrderSelectionIndex == 0)
            {
                _filter.WorkOrderFilter = null;
                _filter.NoWorkOrder = false;
            }
            else if (WorkOrderSelectionIndex == 1)
            {
                _filter.WorkOrderFilter = null;
                _filter.NoWorkOrder = true;
            }
            else
            {
                _filter.WorkOrderFilter = WorkOrders.Where(x => x.IsChecked).Select(x => x.Value).ToList();
                _filter.NoWorkOrder = false;
            }

            if (PrioritySelectionIndex == 0)
            {
                _filter.PriorityFilter = null;
            }
            else
            {
                _filter.PriorityFilter = Priorities.Where(x => x.IsChecked).Select(x => x.Value).ToList();
            }

            if (TechnologySelectionIndex == 0)
            {
                _filter.TechnologyFilter = null;
            }
            else
            {
                _filter.TechnologyFilter = Technologies.Where(x => x.IsChecked).Select(x => x.Value).ToList();
            }

            // Called last so that it sees every field set above.
            _filter.Update();
        }
    }
}
