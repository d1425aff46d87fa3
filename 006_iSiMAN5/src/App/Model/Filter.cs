/*
 * Narrows inventory queries for trees, shrubs and their groups, and holds the filter settings that
 * drive this, raising property-change notices when each one changes. ApplyFilter adds Where
 * clauses to an item query and ApplyWorkFilter to a work query; both build their work conditions
 * with WorkPredicate, so work state, work order, priority and technology rules stay the same for
 * items and for works. A saved query is not applied here: GetQueryFilter returns it as SQL text
 * with parameters for the caller to run. Setters only raise PropertyChanged; FilterChanged is
 * raised only when Update runs, either called directly or from SetDefaults.
 */
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Queries;
using iSiMAN5.Data.Models;
using LinqKit;
using LinqKit.Core;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace iSiMAN5.App.Model
{
    public class Filter : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Disabled turns the work filter off; None matches items that have no works at all; Any,
        /// Due and Done match items having at least one work of that kind.
        /// </summary>
        public enum TreeWorkStates
        {
            Disabled,
            Any,
            Due,
            Done,
            None
        }

        /// <summary>
        /// Chooses how PriorityFilter and TechnologyFilter combine, and only takes effect when both
        /// lists are set.
        /// </summary>
        public enum Operators
        {
            And,
            Or
        }

        /// <summary>
        /// A null list or cycle means that part of the filter is off; all four type flags default
        /// to true, so every item type is shown.
        /// </summary>
        private int? _inspectionCycleFilter;
        private bool _hasLocationFilter;
        private bool _tree = true;
        private bool _treeGroup = true;
        private bool _shrub = true;
        private bool _shrubGroup = true;
        private TreeWorkStates _treeWorkFilterState;
        private List<Guid> _workOrderFilter;
        private bool _noWorkOrder;
        private List<Guid> _priorityFilter;
        private List<Guid> _technologyFilter;
        private Operators _priorityTechnologyOperator;
        private QueryResult _queryFilter;

        public Filter()
        {
        }

        public bool IsFilterSet => IsQueryableFilterSet || IsQueryFilterSet;

        public int? InspectionCycleFilter
        {
            get => _inspectionCycleFilter;
            set
            {
                // Setting the same value again returns early and raises no notices.
                if (InspectionCycleFilter == value)
                    return;

                _inspectionCycleFilter = value;
                // Derived flags are announced as well, because their getters read this value and
                // bound views would otherwise show stale state.
                OnPropertyChanged(nameof(IsQueryableFilterSet));
                OnPropertyChanged(nameof(IsFilterSet));
                OnPropertyChanged(nameof(InspectionCycleFilter));
            }
        }

        /// <summary>
        /// A true value keeps only items with no position: trees and shrubs missing latitude or
        /// longitude, and groups missing geometry.
        /// </summary>
        public bool NoLocationFilter
        {
            get => _hasLocationFilter;
            set
            {
                if (_hasLocationFilter == value)
                    return;

                _hasLocationFilter = value;
                OnPropertyChanged(nameof(IsQueryableFilterSet));
                OnPropertyChanged(nameof(IsFilterSet));
                OnPropertyChanged(nameof(NoLocationFilter));
            }
        }

        public bool Tree
        {
            get => _tree;
            set
            {
                if (_tree == value)
                    return;

                _tree = value;
                OnPropertyChanged(nameof(IsTypeFilterSet));
                OnPropertyChanged(nameof(IsQueryableFilterSet));
                OnPropertyChanged(nameof(IsFilterSet));
                OnPropertyChanged(nameof(Tree));
            }
        }

        public bool TreeGroup
        {
            get => _treeGroup;
            set
            {
                if (_treeGroup == value)
                    return;

                _treeGroup = value;
                OnPropertyChanged(nameof(IsTypeFilterSet));
                OnPropertyChanged(nameof(IsQueryableFilterSet));
                OnPropertyChanged(nameof(IsFilterSet));
                OnPropertyChanged(nameof(TreeGroup));
            }
        }

        public bool Shrub
        {
            get => _shrub;
            set
            {
                if (_shrub == value)
                    return;

                _shrub = value;
                OnPropertyChanged(nameof(IsTypeFilterSet));
                OnPropertyChanged(nameof(IsQueryableFilterSet));
                OnPropertyChanged(nameof(IsFilterSet));
                OnPropertyChanged(nameof(Shrub));
            }
        }

        public bool ShrubGroup
        {
            get => _shrubGroup;
            set
            {
                if (_shrubGroup == value)
                    return;

                _shrubGroup = value;
                OnPropertyChanged(nameof(IsTypeFilterSet));
                OnPropertyChanged(nameof(IsQueryableFilterSet));
                OnPropertyChanged(nameof(IsFilterSet));
                OnPropertyChanged(nameof(ShrubGroup));
            }
        }

        public TreeWorkStates TreeWorkFilterState
        {
            get => _treeWorkFilterState;
            set
            {
                if (_treeWorkFilterState == value)
                    return;

                _treeWorkFilterState = value;
                OnPropertyChanged(nameof(IsTreeWorkFilterSet));
                OnPropertyChanged(nameof(IsWorkOrderFilterSet));
                OnPropertyChanged(nameof(IsQueryableFilterSet));
                OnPropertyChanged(nameof(IsFilterSet));
                OnPropertyChanged(nameof(TreeWorkFilterState));
            }
        }

        public List<Guid> WorkOrderFilter
        {
            get => _workOrderFilter;
            set
            {
                // Equals on two lists compares references, so assigning a new list with the same
                // GUIDs still notifies, while changing the current list in place notifies nothing.
                if (Equals(WorkOrderFilter, value))
                    return;

                _workOrderFilter = value;
                OnPropertyChanged(nameof(IsWorkOrderFilterSet));
                OnPropertyChanged(nameof(WorkOrderFilter));
            }
        }

        public bool NoWorkOrder
        {
            get => _noWorkOrder;
            set
            {
                if (_noWorkOrder == value)
                    return;

                _noWorkOrder = value;
                OnPropertyChanged(nameof(IsWorkOrderFilterSet));
                OnPropertyChanged(nameof(NoWorkOrder));
            }
        }

        /// <summary>
        /// A work order choice only counts when the work filter is on; with TreeWorkFilterState at
        /// Disabled it is ignored.
        /// </summary>
        public bool IsWorkOrderFilterSet => IsTreeWorkFilterSet && (NoWorkOrder || WorkOrderFilter != null);

        /// <summary>
        /// WorkOrderFilter, PriorityFilter and TechnologyFilter only reach the query through the
        /// work predicate, so they never make this true by themselves.
        /// </summary>
        public bool IsQueryableFilterSet => InspectionCycleFilter.HasValue || NoLocationFilter || IsTypeFilterSet ||
                                            IsTreeWorkFilterSet;

        /// <summary>
        /// True when at least one item type is switched off.
        /// </summary>
        public bool IsTypeFilterSet => !Tree || !TreeGroup || !Shrub || !ShrubGroup;
        public bool IsQueryFilterSet => QueryFilter != null;
        public bool IsTreeWorkFilterSet => TreeWorkFilterState != TreeWorkStates.Disabled;

        public List<Guid> PriorityFilter
        {
            get => _priorityFilter;
            set
            {
                if (Equals(PriorityFilter, value))
                    return;

                _priorityFilter = value;
                OnPropertyChanged(nameof(PriorityFilter));
            }
        }

        public List<Guid> TechnologyFilter
        {
            get => _technologyFilter;
            set
            {
                if (Equals(TechnologyFilter, value))
                    return;

                _technologyFilter = value;
                OnPropertyChanged(nameof(TechnologyFilter));
            }
        }

        public Operators PriorityTechnologyOperator
        {
            get => _priorityTechnologyOperator;
            set
            {
                if (_priorityTechnologyOperator == value)
                    return;

                _priorityTechnologyOperator = value;
                OnPropertyChanged(nameof(PriorityTechnologyOperator));
            }
        }

        /// <summary>
        /// The saved query's result; any non-null value counts as a set filter.
        /// </summary>
        public QueryResult QueryFilter
        {
            get => _queryFilter;
            set
            {
                if (Equals(_queryFilter, value))
                    return;

                _queryFilter = value;
                OnPropertyChanged(nameof(IsQueryFilterSet));
                OnPropertyChanged(nameof(IsFilterSet));
                OnPropertyChanged(nameof(QueryFilter));
            }
        }

        public event EventHandler FilterChanged;

        /// <summary>
        /// The event is raised with a null sender and empty arguments.
        /// </summary>
        private void OnFilterChanged()
        {
            FilterChanged?.Invoke(null, new EventArgs());
        }

        /// <summary>
        /// Each active part adds a Where clause to the query, so the parts combine with AND; if
        /// nothing queryable is set, the query comes back unchanged.
        /// </summary>
        public IQueryable<T> ApplyFilter<T>(IQueryable<T> query) where T : InventoryItem
        {
            if (IsQueryableFilterSet)
            {
                // None is handled here rather than through WorkPredicate: it keeps items whose
                // Works collection is empty.
                if (TreeWorkFilterState == TreeWorkStates.None)
                {
                    query = query.Where(x => !x.Works.Any());
                }
                else if (TreeWorkFilterState != TreeWorkStates.Disabled)
                {
                    Expression<Func<Work, bool>> workPredicate = WorkPredicate();
                    // AsExpandable lets LinqKit expand the Compile call into the work predicate's
                    // expression tree, so Entity Framework can translate it into SQL inside the
                    // Any.
                    query = query.AsExpandable().Where(x => x.Works.Any(workPredicate.Compile()));
                }

                if (InspectionCycleFilter != null)
                {
                    // The window runs from today at midnight to midnight of the day after now plus
                    // the cycle months; with 3 it reaches one day past three months ahead, so a
                    // due date anywhere on that last day still matches.
                    var start = DateTime.Now.Date;
                    var end = DateTime.Now.AddMonths(InspectionCycleFilter.Value).AddDays(1).Date;
                    // The next inspection is computed in the database as the inspection date plus
                    // the cycle's months; items lacking either value are left out.
                    query = query.Where(x => x.InspectionDate != null && x.InspectionCycle != null &&
                                             DbFunctions.AddMonths(x.InspectionDate, x.InspectionCycle.Months) >=
                                             start &&
                                             DbFunctions.AddMonths(x.InspectionDate, x.InspectionCycle.Months) <=
                                             end);
                }

                if (NoLocationFilter)
                {
                    query = query.Where(x =>
                        (x is Tree && ((x as Tree).GpsLatitude == null || (x as Tree).GpsLongitude == null)) ||
                        (x is Shrub && ((x as Shrub).GpsLatitude == null || (x as Shrub).GpsLongitude == null)) ||
                        (x is TreeGroup && (x as TreeGroup).GroupGeometry == null) ||
                        (x is ShrubGroup && (x as ShrubGroup).GroupGeometry == null));
                }

                if (IsTypeFilterSet)
                {
                    // Each type passes only if its flag is on; the flags are read from this
                    // instance when the query runs.
                    query = query.Where(x => (x is Tree && Tree) || (x is TreeGroup && TreeGroup) || (x is Shrub && Shrub) ||
                                             (x is ShrubGroup && ShrubGroup));
                }
            }

            return query;
        }

        /// <summary>
        /// Applies only the work part of the filter to works directly; under None no work can
        /// match, so the result is empty.
        /// </summary>
        public IQueryable<Work> ApplyWorkFilter(IQueryable<Work> query)
        {
            if (IsTreeWorkFilterSet)
            {
                if (TreeWorkFilterState == TreeWorkStates.None)
                {
                    query = query.Where(x => false);
                }
                else if (TreeWorkFilterState != TreeWorkStates.Disabled)
                {
                    var workPredicate = WorkPredicate();
                    query = query.AsExpandable().Where(workPredicate);
                }
            }

            return query;
        }

        /// <summary>
        /// Does nothing unless IsFilterSet is true, so priority, technology or work order lists set
        /// while the work filter is Disabled stay as they are.
        /// </summary>
        public void SetDefaults()
        {
            if (IsFilterSet)
            {
                InspectionCycleFilter = null;
                NoLocationFilter = false;
                Tree = true;
                TreeGroup = true;
                Shrub = true;
                ShrubGroup = true;
                TreeWorkFilterState = TreeWorkStates.Disabled;
                WorkOrderFilter = null;
                NoWorkOrder = false;
                PriorityFilter = null;
                TechnologyFilter = null;
                PriorityTechnologyOperator = Operators.And;
                QueryFilter = null;
                // Each setter above only raises its own notices; one FilterChanged follows once
                // all values are back to their defaults.
                Update();
            }
        }

        public void Update()
        {
            OnFilterChanged();
        }

        /// <summary>
        /// Returns null when no saved query is set; otherwise the SQL and the query's parameter
        /// values.
        /// </summary>
        public (string sql, List<(string name, object value)> para)? GetQueryFilter()
        {
            if (IsQueryFilterSet)
            {
                // The saved SQL is wrapped as a subquery and only its inventory item GUID column
                // is selected, so the result can be used as a list of item identifiers.
                return ($"SELECT \"{QueryManagerService.INVENTORY_ITEM_GUID_ALIAS}\" FROM ({QueryFilter.Sql}) AS \"queryfilter\"",
                    QueryFilter.ParameterValues);
            }

            return null;
        }

        /// <summary>
        /// Returns null when the work filter is Disabled; both callers only call it for a state
        /// other than Disabled or None.
        /// </summary>
        private Expression<Func<Work, bool>> WorkPredicate()
        {
            Expression<Func<Work, bool>> workPredicate = null;
            if (IsTreeWorkFilterSet)
            {
                // Starts as an always-true predicate so each following And narrows it; with Any
                // and no other lists it matches every work.
                workPredicate = PredicateBuilder.New<Work>(true);

                if (TreeWorkFilterState == TreeWorkStates.Any)
                {
                    workPredicate = workPredicate.And(x => true);
                }
                else if (TreeWorkFilterState == TreeWorkStates.Due)
                {
                    workPredicate = workPredicate.And(x => x.DoneDate == null);
                }
                else if (TreeWorkFilterState == TreeWorkStates.Done)
                {
                    workPredicate = workPredicate.And(x => x.DoneDate != null);
                }
                else if (TreeWorkFilterState == TreeWorkStates.None)
                {
                    workPredicate = workPredicate.And(x => false);
                }

                // NoWorkOrder takes precedence: when it is true, WorkOrderFilter is ignored and
                // only works without a work order match.
                if (NoWorkOrder)
                {
                    workPredicate = workPredicate.And(x => x.WorkOrderGuid == null);
                }
                else if (WorkOrderFilter != null)
                {
                    // An empty list matches no work; the list is read when the query runs, and a
                    // work with no work order never matches it.
                    workPredicate = workPredicate.And(x => WorkOrderFilter.Contains(x.WorkOrderGuid.Value));
                }

                // OR is used only when both lists are set; for example, priority {P} and
                // technology {T} with Or keeps works having P or T, while And keeps only works
                // having both.
                if (PriorityFilter != null && TechnologyFilter != null &&
                    PriorityTechnologyOperator == Operators.Or)
                {
                    workPredicate = workPredicate.And(x =>
                        PriorityFilter.Contains(x.PriorityGuid.Value) ||
                        TechnologyFilter.Contains(x.TechnologyGuid.Value));
                }
                else
                {
                    // With a single list set the operator makes no difference, and that list alone
                    // restricts the works.
                    if (PriorityFilter != null)
                    {
                        workPredicate = workPredicate.And(x => PriorityFilter.Contains(x.PriorityGuid.Value));
                    }

                    if (TechnologyFilter != null)
                    {
                        workPredicate = workPredicate.And(x => TechnologyFilter.Contains(x.TechnologyGuid.Value));
                    }
                }
            }

            return workPredicate;
        }
    }
}
