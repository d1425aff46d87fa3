/*
 * Presents a work-order task, a Work record, for editing. It resolves the task's priority and
 * technology Guids to lookup-table DTOs through the project and wraps its inventory item. Mapping
 * from the model runs once in the constructor and also fills Levels with the item's location
 * hierarchy. MapToModelObject writes the selected lookup Guids back. A Work without an inventory
 * item cannot be wrapped, because the constructor then throws.
 */
using System;
using System.Collections.Generic;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.Data.Models;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Localization;

namespace iSiMAN5.App.Model.Dto
{
    public class WorkOrderWorkDto : BaseModelDto<Work>
    {
        private DateTime _createdDate;
        private DateTime? _doneDate;
        private DateTime? _acceptanceDate;
        private decimal? _cost;
        private decimal? _quantity;
        private string _comments;
        private PriorityDto _priorityDto;
        private TechnologyDto _technologyDto;
        private InventoryItemDto _inventoryItemDto;
  
        private Dictionary<string, string> _levels;

        /// <summary>
        /// With a null work no mapping runs, and all properties keep their defaults, including an
        /// empty Levels.
        /// </summary>
        public WorkOrderWorkDto(Work work, ProjectDto project) : base(work)
        {
            if (work != null)
            {
                MapFromModelObject(project);
            }
        }

        public DateTime CreatedDate
        {
            get => _createdDate;
            set
            {
                if (DateTime.Equals(_createdDate, value))
                {
                    return;
                }

                _createdDate = value;
                OnPropertyChanged(nameof(CreatedDate));
            }
        }

        public DateTime? DoneDate
        {
            get => _doneDate;
            set
            {
                if (Nullable.Equals(DoneDate, value))
                {
                    return;
                }

                _doneDate = value;
                OnPropertyChanged(nameof(DoneDate));
            }
        }

        public DateTime? AcceptanceDate
        {
            get => _acceptanceDate;
            set
            {
                if (Nullable.Equals(AcceptanceDate, value))
                {
                    return;
                }

                _acceptanceDate = value;
                OnPropertyChanged(nameof(AcceptanceDate));
            }
        }

        public decimal? Cost
        {
            get => _cost;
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

        public decimal? Quantity
        {
            get => _quantity;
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

        public string Comments
        {
            get => _comments;
            set
            {
                if (string.Equals(_comments, value, StringComparison.Ordinal))
                {
                    return;
                }

                _comments = value;
                OnPropertyChanged(nameof(Comments));
            }
        }

        public PriorityDto PriorityDto
        {
            get => _priorityDto;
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

        public TechnologyDto TechnologyDto
        {
            get => _technologyDto;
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

        public InventoryItemDto InventoryItemDto
        {
            get => _inventoryItemDto;
            set
            {
                if (Equals(_inventoryItemDto, value))
                {
                    return;
                }

                _inventoryItemDto = value;
                OnPropertyChanged(nameof(InventoryItemDto));
            }
        }

        /// <summary>
        /// Created on first access and filled only by the constructor's mapping. Keys are
        /// LevelSettingsGuid strings and values are level names.
        /// </summary>
        public Dictionary<string, string> Levels
        {
            get
            {
                if (_levels == null)
                {
                    _levels = new Dictionary<string, string>();
                }

                return _levels;
            }
        }

        /// <summary>
        /// After the base mapping, the lookup Guids are written back; a cleared priority or
        /// technology writes a null Guid.
        /// </summary>
        public override void MapToModelObject()
        {
            base.MapToModelObject();

            ModelObject.PriorityGuid = PriorityDto?.Guid;
            ModelObject.TechnologyGuid = TechnologyDto?.Guid;
        }

        private void MapFromModelObject(ProjectDto project)
        {
            MapFromModelObject();
            // Without a project the lookup properties stay null, but the inventory item is still
            // required and is wrapped with the null project.
            if (project != null)
            {
                PriorityDto = project.GetLookuptableValue<PriorityDto>(ModelObject.PriorityGuid);
                TechnologyDto = project.GetLookuptableValue<TechnologyDto>(ModelObject.TechnologyGuid);
            }

            // A missing inventory item aborts construction with a localized ISiManException.
            if (ModelObject.InventoryItem == null)
            {
                throw new ISiManException(LocalizationHelper.GetLocalized("Messages.InventoryItemNotFound", true));
            }
            else
            {
                this.InventoryItemDto =
                    InventoryItemDto.Create(ModelObject.InventoryItem, project, false);
            }


            // Walks from the item's own level up through ParentLevel to the root. A level "Park"
            // whose parent is "District" gives two entries, with the item's level added first.
            // Dictionary.Add throws if two levels in the chain share a LevelSettingsGuid.
            for (var level = ModelObject.InventoryItem.Level; level != null; level = level.ParentLevel)
            {
                Levels.Add(level.LevelSettingsGuid.ToString(), level.Name);
            }
        }
    }
}
