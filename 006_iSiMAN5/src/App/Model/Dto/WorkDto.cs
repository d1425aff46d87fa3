/*
 * Wraps a stored Work record for editing. Scalar values and six lookup references are held in
 * properties that screens bind to. The public constructor maps the record in through the base
 * mapping. Given a project, it then turns each lookup Guid into an entry of that project's lookup
 * tables. MapToModelObject reverses the trip: it runs the base mapping and writes each lookup
 * entry back as its Guid. Every setter ignores a value equal to the current one; otherwise it
 * stores the value and raises PropertyChanged with the property's name.
 */
namespace iSiMAN5.App.Model.Dto
{
    using System;

    using iSiMAN5.App.Model.Dto.Lookuptables;
    using iSiMAN5.App.Model.Base;
    using iSiMAN5.Data.Models;

    /// <summary>
    /// The DTO class representation for the "Work" business entity (model).
    /// </summary>
    public class WorkDto : BaseModelDto<Work>
    {
        #region "Fields"

        /// <summary>
        /// Not nullable, so it holds default(DateTime), which is DateTime.MinValue, until a value
        /// is assigned.
        /// </summary>
        private DateTime _createdDate;
        /// <summary>
        /// Done, planned and acceptance dates are nullable: null means no date is set, and the
        /// setters treat two nulls as equal.
        /// </summary>
        private DateTime? _doneDate;
        private DateTime? _plannedDate;
        private DateTime? _acceptenceDate;
        private string _author;
        private string _acceptor;
        private string _worker;
        /// <summary>
        /// Time, quantity and cost are nullable decimals, where null means no value has been
        /// entered.
        /// </summary>
        private decimal? _timeRequirements;
        private decimal? _quantity;
        private decimal? _cost;
        private string _account;
        private string _comments;
        private int? _repetition;

        /// <summary>
        /// Lookup fields hold the resolved entries from the owning project's lookup tables, while
        /// the Work model itself stores only their Guids. They stay null when no project is given.
        /// </summary>
        private AccessDto _accessDto;
        private ExecutionDto _executionDto;
        private PriorityDto _priorityDto;
        private TechnologyDto _technologyDto;
        private ToolAdviceDto _toolAdviceDto;
        private WorkLimitationsDto _workLimitationsDto;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Creates the instance of the DTO based on the passed model object.
        /// </summary>
        /// <param name="work">The Work model object to use as a source data.</param>
        /// <param name="project">The owning ProjectDto object.</param>
        public WorkDto(Work work, ProjectDto project) : base(work)
        {
            // A null Work skips all mapping in this class, so every property keeps its default and
            // no PropertyChanged events are raised.
            if (work != null)
            {
                // Runs the private overload, which also needs the project to resolve lookup
                // entries. The project is used only here and is not stored.
                MapFromModelObject(project);
            }
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Maps data from the DTO object to the corresponding Model object.
        /// </summary>
        public override void MapToModelObject()
        {
            // The base mapping runs first, and the lines below only add the lookup links on top of
            // it.
            base.MapToModelObject();

            // Each lookup is written as its Guid, and a null lookup writes a null Guid, which
            // clears that link on the model. A DTO built without a project has all six lookups
            // null, so calling this on it clears all six links.
            ModelObject.AccessGuid = AccessDto?.Guid;
            ModelObject.ExecutionGuid = ExecutionDto?.Guid;
            ModelObject.PriorityGuid = PriorityDto?.Guid;
            ModelObject.TechnologyGuid = TechnologyDto?.Guid;
            ModelObject.ToolAdviceGuid = ToolAdviceDto?.Guid;
            ModelObject.WorkLimitationsGuid = WorkLimitationsDto?.Guid;
        }

        /// <summary>
        /// Maps data from the Model object to the corresponding DTO object.
        /// </summary>
        private void MapFromModelObject(ProjectDto project)
        {
            // Base mapping runs before the lookups are resolved. The lookup Guids are read
            // straight from ModelObject, not from this DTO.
            MapFromModelObject();

            // Without a project the six lookup properties keep their null defaults.
            if (project != null)
            {
                // Each Guid is passed to GetLookuptableValue with the lookup's DTO type, for
                // example PriorityGuid with PriorityDto. The result is assigned through the
                // property, so PropertyChanged fires for each lookup that ends up different from
                // its previous value.
                AccessDto = project.GetLookuptableValue<AccessDto>(ModelObject.AccessGuid);
                ExecutionDto = project.GetLookuptableValue<ExecutionDto>(ModelObject.ExecutionGuid);
                PriorityDto = project.GetLookuptableValue<PriorityDto>(ModelObject.PriorityGuid);
                TechnologyDto = project.GetLookuptableValue<TechnologyDto>(ModelObject.TechnologyGuid);
                ToolAdviceDto = project.GetLookuptableValue<ToolAdviceDto>(ModelObject.ToolAdviceGuid);
                WorkLimitationsDto = project.GetLookuptableValue<WorkLimitationsDto>(ModelObject.WorkLimitationsGuid);
            }
        }

        #endregion

        #region "Properties"

        /// <summary>
        /// Gets or sets the Created Date property value.
        /// </summary>
        public DateTime CreatedDate
        {
            get { return _createdDate; }
            set
            {
                // DateTime.Equals compares ticks only and ignores Kind. Assigning the same tick
                // count with a different Kind therefore neither stores it nor raises
                // PropertyChanged.
                if (DateTime.Equals(_createdDate, value))
                {
                    return;
                }

                _createdDate = value;
                // The event is raised only after the field is updated, so handlers that read
                // CreatedDate in response already see the new value.
                OnPropertyChanged(nameof(CreatedDate));
            }
        }

        /// <summary>
        /// Gets or sets the Done Date property value.
        /// </summary>
        public DateTime? DoneDate
        {
            get { return _doneDate; }
            set
            {
                // Nullable.Equals treats two nulls as equal and null against any date as
                // different, so clearing a set date does raise PropertyChanged. This setter reads
                // the property while others read the field, and both give the same value.
                if (Nullable.Equals(DoneDate, value))
                {
                    return;
                }

                _doneDate = value;
                OnPropertyChanged(nameof(DoneDate));
            }
        }

        /// <summary>
        /// Gets or sets the Planned Date property value.
        /// </summary>
        public DateTime? PlannedDate
        {
            get { return _plannedDate; }
            set
            {
                if (Nullable.Equals(PlannedDate, value))
                {
                    return;
                }

                _plannedDate = value;
                OnPropertyChanged(nameof(PlannedDate));
            }
        }

        /// <summary>
        /// Gets or sets the Acceptence Date property value.
        /// </summary>
        public DateTime? AcceptanceDate
        {
            get { return _acceptenceDate; }
            set
            {
                if (Nullable.Equals(AcceptanceDate, value))
                {
                    return;
                }

                _acceptenceDate = value;
                OnPropertyChanged(nameof(AcceptanceDate));
            }
        }

        /// <summary>
        /// Gets or sets the Author property value.
        /// </summary>
        public string Author
        {
            get { return _author; }
            set
            {
                // Ordinal comparison is case-sensitive and does not treat null and an empty string
                // as equal. Changing "abc" to "ABC", or null to "", therefore raises
                // PropertyChanged.
                if (String.Equals(_author, value, StringComparison.Ordinal))
                {
                    return;
                }

                _author = value;
                OnPropertyChanged(nameof(Author));
            }
        }

        /// <summary>
        /// Gets or sets the Acceptor property value.
        /// </summary>
        public string Acceptor
        {
            get { return _acceptor; }
            set
            {
                if (String.Equals(_acceptor, value, StringComparison.Ordinal))
                {
                    return;
                }

                _acceptor = value;
                OnPropertyChanged(nameof(Acceptor));
            }
        }

        /// <summary>
        /// Gets or sets the Worker property value.
        /// </summary>
        public string Worker
        {
            get { return _worker; }
            set
            {
                if (String.Equals(_worker, value, StringComparison.Ordinal))
                {
                    return;
                }

                _worker = value;
                OnPropertyChanged(nameof(Worker));
            }
        }

        /// <summary>
        /// Gets or sets the Time Requirements property value.
        /// </summary>
        public decimal? TimeRequirements
        {
            get { return _timeRequirements; }
            set
            {
                // Decimal equality is numeric. With TimeRequirements at 1.5, assigning 1.50
                // returns here, so the stored 1.5 keeps its scale and nothing is raised.
                if (Nullable.Equals(TimeRequirements, value))
                {
                    return;
                }

                _timeRequirements = value;
                OnPropertyChanged(nameof(TimeRequirements));
            }
        }

        /// <summary>
        /// Gets or sets the Quantity property value.
        /// </summary>
        public decimal? Quantity
        {
            get { return _quantity; }
            set
            {
                if (Nullable.Equals(Quantity, value))
                {
                    return;
                }

                _quantity = value;
                OnPropertyChanged(nameof(Quantity));
            }
        }

        /// <summary>
        /// Gets or sets the Cost property value.
        /// </summary>
        public decimal? Cost
        {
            get { return _cost; }
            set
            {
                if (Nullable.Equals(Cost, value))
                {
                    return;
                }

                _cost = value;
                OnPropertyChanged(nameof(Cost));
            }
        }

        /// <summary>
        /// Gets or sets the Account property value.
        /// </summary>
        public string Account
        {
            get { return _account; }
            set
            {
                if (String.Equals(_account, value, StringComparison.Ordinal))
                {
                    return;
                }

                _account = value;
                OnPropertyChanged(nameof(Account));
            }
        }

        /// <summary>
        /// Gets or sets the Comments property value.
        /// </summary>
        public string Comments
        {
            get { return _comments; }
            set
            {
                if (String.Equals(_comments, value, StringComparison.Ordinal))
                {
                    return;
                }

                _comments = value;
                OnPropertyChanged(nameof(Comments));
            }
        }

        /// <summary>
        /// Gets or sets the Repetition property value.
        /// </summary>
        public int? Repetition
        {
            get { return _repetition; }
            set
            {
                // 0 and null are different values here, so replacing null with 0 raises
                // PropertyChanged.
                if (Nullable.Equals(Repetition, value))
                {
                    return;
                }

                _repetition = value;
                OnPropertyChanged(nameof(Repetition));
            }
        }

        #region "Lookuptable properties"

        /// <summary>
        /// Gets or sets the AccessDto property value.
        /// </summary>
        public AccessDto AccessDto
        {
            get { return _accessDto; }
            set
            {
                // Compares with the static object.Equals, which treats two nulls as equal and
                // otherwise calls the lookup type's Equals. Assigning null over a set entry raises
                // PropertyChanged.
                if (Equals(_accessDto, value))
                {
                    return;
                }

                _accessDto = value;
                OnPropertyChanged(nameof(AccessDto));
            }
        }

        /// <summary>
        /// Gets or sets the ExecutionDto property value.
        /// </summary>
        public ExecutionDto ExecutionDto
        {
            get { return _executionDto; }
            set
            {
                if (Equals(_executionDto, value))
                {
                    return;
                }

                _executionDto = value;
                OnPropertyChanged(nameof(ExecutionDto));
            }
        }

        /// <summary>
        /// Gets or sets the PriorityDto property value.
        /// </summary>
        public PriorityDto PriorityDto
        {
            get { return _priorityDto; }
            set
            {
                if (Equals(_priorityDto, value))
                {
                    return;
                }

                _priorityDto = value;
                OnPropertyChanged(nameof(PriorityDto));
            }
        }

        /// <summary>
        /// Gets or sets the TechnologyDto property value.
        /// </summary>
        public TechnologyDto TechnologyDto
        {
            get { return _technologyDto; }
            set
            {
                if (Equals(_technologyDto, value))
                {
                    return;
                }

                _technologyDto = value;
                OnPropertyChanged(nameof(TechnologyDto));
            }
        }

        /// <summary>
        /// Gets or sets the ToolAdviceDto property value.
        /// </summary>
        public ToolAdviceDto ToolAdviceDto
        {
            get { return _toolAdviceDto; }
            set
            {
                if (Equals(_toolAdviceDto, value))
                {
                    return;
                }

                _toolAdviceDto = value;
                OnPropertyChanged(nameof(ToolAdviceDto));
            }
        }

        /// <summary>
        /// Gets or sets the WorkLimitationsDto property value.
        /// </summary>
        public WorkLimitationsDto WorkLimitationsDto
        {
            get { return _workLimitationsDto; }
            set
            {
                // Like the other lookups, a change here reaches the model only when
                // MapToModelObject next runs and writes WorkLimitationsGuid.
                if (Equals(_workLimitationsDto, value))
                {
                    return;
                }

                _workLimitationsDto = value;
                OnPropertyChanged(nameof(WorkLimitationsDto));
            }
        }

        #endregion

        #endregion
    }
}
