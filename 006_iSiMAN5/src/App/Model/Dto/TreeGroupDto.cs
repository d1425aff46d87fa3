/*
 * Wraps a stored tree group record in a bindable object whose setters raise change notifications
 * only when a value really changes. MapFromModelObject copies the record's plain values in,
 * MapLookuptables turns its stored Guids into lookup table entries from the project, and
 * MapRelations wraps each stored species entry. MapToModelObject writes the values and the chosen
 * lookup Guids back, and its repository overload then brings the stored species list in line with
 * the edited one. Copy starts a new inspection record in the same project and level that carries
 * over only the species.
 */
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Repositories;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace iSiMAN5.App.Model.Dto
{
    class TreeGroupDto : InventoryItemDto, IInventoryItemGroupDto
    {
        public TreeGroupDto(TreeGroup treeGroup) : base(treeGroup)
        {

        }

        #region Properties

        /// <summary>
        /// Uses an "as" cast, so it is null when the wrapped model object is not a TreeGroup.
        /// </summary>
        public TreeGroup TreeGroupModelObject => ModelObject as TreeGroup;

        public override string Species => LocalizationHelper.GetLocalized("TreeGroup", true);

        public override InventoryItemTypes Type => InventoryItemTypes.TreeGroup;

        /// <summary>
        /// A group counts as located only when it has a non-empty outline; a null or empty geometry
        /// gives false.
        /// </summary>
        public override bool HasLocation => !String.IsNullOrEmpty(GroupGeometry);

        private string groupGeometry;
        public string GroupGeometry
        {
            get => groupGeometry;
            set
            {
                // The static string.Equals treats two nulls as equal, so setting null over null
                // raises nothing.
                if (string.Equals(groupGeometry, value))
                {
                    return;
                }

                this.groupGeometry = value;
                // HasLocation is computed from GroupGeometry and has no setter, so it has to be
                // announced here or bindings to it would keep the old value.
                this.OnPropertyChanged(nameof(HasLocation));
                this.OnPropertyChanged();
            }
        }

        private decimal? groupCanopyCoverage;
        public decimal? GroupCanopyCoverage
        {
            get => groupCanopyCoverage;
            set
            {
                // Nullable.Equals treats null and null as equal and a value and null as different,
                // so clearing a set value still notifies.
                if (Nullable.Equals(GroupCanopyCoverage, value))
                {
                    return;
                }
                groupCanopyCoverage = value;
                this.OnPropertyChanged();
            }
        }

        private decimal? groupLength;
        public decimal? GroupLength
        {
            get => groupLength;
            set
            {
                if (Nullable.Equals(GroupLength, value))
                {
                    return;
                }
                groupLength = value;
                this.OnPropertyChanged();
            }
        }

        private decimal? groupWidth;
        public decimal? GroupWidth
        {
            get => groupWidth;
            set
            {
                if (Nullable.Equals(GroupWidth, value))
                {
                    return;
                }
                groupWidth = value;
                this.OnPropertyChanged();
            }
        }

        private GroupTypeDto groupTypeDto;
        public GroupTypeDto GroupTypeDto
        {
            get => groupTypeDto;
            set
            {
                // The static object.Equals also accepts nulls, and it uses the lookup DTO's own
                // Equals when that type overrides it.
                if (Equals(groupTypeDto, value))
                {
                    return;
                }

                groupTypeDto = value;

                this.OnPropertyChanged();
            }
        }

        private LocationDto locationDto;
        public LocationDto LocationDto
        {
            get => locationDto;
            set
            {
                if (Equals(locationDto, value))
                {
                    return;
                }

                locationDto = value;

                this.OnPropertyChanged();
            }
        }

        private SafetyExpectationDto safetyExpectationDto;
        public SafetyExpectationDto SafetyExpectationDto
        {
            get => safetyExpectationDto;
            set
            {
                if (Equals(safetyExpectationDto, value))
                {
                    return;
                }

                safetyExpectationDto = value;

                this.OnPropertyChanged();
            }
        }


        private List<InventoryItemGroupSpeciesDto> inventoryItemGroupSpeciesDtos = new List<InventoryItemGroupSpeciesDto>();
        public List<InventoryItemGroupSpeciesDto> InventoryItemGroupSpeciesDtos
        {
            get => inventoryItemGroupSpeciesDtos;
            set
            {
                // Lists are compared by reference, so adding to or removing from the current list
                // never raises a notification here.
                if (Equals(this.InventoryItemGroupSpeciesDtos, value))
                {
                    return;
                }

                inventoryItemGroupSpeciesDtos = value;

                this.OnPropertyChanged();
            }
        }

        #endregion

        #region Methods

        public override void MapFromModelObject()
        {
            // Only plain values come across here; lookup DTOs and species are filled by
            // MapLookuptables and MapRelations.
            this.TreeGroupModelObject.MapTo<TreeGroup, TreeGroupDto>(this);

        }

        public override void MapToModelObject()
        {
            // The base mapping runs first, so values that MapTo and the Guid lines below write
            // override anything the base set.
            base.MapToModelObject();

            this.MapTo<TreeGroupDto, TreeGroup>(TreeGroupModelObject);

            // Lookup DTOs are written back as their Guids, and a null DTO clears the stored Guid
            // to null.
            TreeGroupModelObject.AmenityValueGuid = this.AmenityValueDto?.Guid;
            TreeGroupModelObject.GroupTypeGuid = this.GroupTypeDto?.Guid;
            TreeGroupModelObject.HabitatGuid = this.HabitatDto?.Guid;
            TreeGroupModelObject.HabitatValueGuid = this.HabitatValueDto?.Guid;
            TreeGroupModelObject.InspectionCycleGuid = this.InspectionCycleDto?.Guid;
            TreeGroupModelObject.LocationGuid = this.LocationDto?.Guid;
            TreeGroupModelObject.SafetyExpectationGuid = this.SafetyExpectationDto?.Guid;

        }

        public override void MapToModelObject(IRepository repository)
        {
            base.MapToModelObject(repository);

            // Works on a copy so that matched DTOs can be removed without touching the bound list;
            // whatever is left at the end has no stored counterpart.
            var list = this.InventoryItemGroupSpeciesDtos.ToList();

            // Loops over a snapshot, so the loop still works if the model's collection changes
            // while it runs.
            foreach (var model in this.TreeGroupModelObject.InventoryItemGroupSpecies.ToList())
            {
                // Pairs stored and edited species by Guid, e.g. stored A, B and edited A, C: B is
                // deleted, A updated, C added below.
                var dto = list.Where(x => x.Guid == model.Guid).FirstOrDefault();

                if (dto == null)
                {
                    // The record is removed through the repository with the Deleted state.
                    repository.Delete(model, Data.Models.Base.RecordStates.Deleted);
                }
                else
                {
                    dto.MapToModelObject(model);
                    list.Remove(dto);
                }
            }

            foreach (var dto in list)
            {
                // Each new stored species entry is tied to this group through its Guid.
                var model = new InventoryItemGroupSpecies()
                {
                    InventoryItemGuid = this.Guid
                };

                dto.MapToModelObject(model);

                this.TreeGroupModelObject.InventoryItemGroupSpecies.Add(model);
            }
        }

        public override InventoryItemDto Copy(int number, string tag)
        {
            // The copy gets a fresh Guid, a new empty TreeGroup, the caller's number and tag, and
            // the current inspector as both first and latest inspector; the outline, sizes and
            // lookups are not carried over.
            var dto = new TreeGroupDto(new TreeGroup())
            {
                Guid = Guid.NewGuid(),
                ProjectGuid = ProjectGuid,
                LevelGuid = LevelGuid,
                Number = number,
                Tag = tag,
                Inspector = Program.Settings.Inspector,
                FirstInspector = Program.Settings.Inspector
            };

            // Both dates are set from one DateTime.Now reading, so they are exactly equal.
            dto.FirstInspectionDate = dto.InspectionDate = DateTime.Now;

            // The species list is kept, but each count starts at zero and has no stored model
            // behind it.
            foreach (var speciesDto in InventoryItemGroupSpeciesDtos)
            {
                dto.InventoryItemGroupSpeciesDtos
                    .Add(new InventoryItemGroupSpeciesDto(null, null)
                    {
                        PlantSpeciesDto = speciesDto.PlantSpeciesDto,
                        Count = 0
                    });
            }

            return dto;
        }


        private protected override void MapLookuptables(ProjectDto project)
        {
            // Each Guid is looked up in the project's lookup tables, and a missing Guid leaves the
            // matching DTO null.
            this.AmenityValueDto = TreeGroupModelObject.AmenityValueGuid.HasValue ? project.GetLookuptableValue<AmenityValueDto>(TreeGroupModelObject.AmenityValueGuid.Value) : null;

            this.GroupTypeDto = TreeGroupModelObject.GroupTypeGuid.HasValue ? project.GetLookuptableValue<GroupTypeDto>(TreeGroupModelObject.GroupTypeGuid.Value) : null;

            this.HabitatDto = TreeGroupModelObject.HabitatGuid.HasValue ? project.GetLookuptableValue<HabitatDto>(TreeGroupModelObject.HabitatGuid.Value) : null;

            this.HabitatValueDto = TreeGroupModelObject.HabitatValueGuid.HasValue ? project.GetLookuptableValue<HabitatValueDto>(TreeGroupModelObject.HabitatValueGuid.Value) : null;

            this.InspectionCycleDto = TreeGroupModelObject.InspectionCycleGuid.HasValue ? project.GetLookuptableValue<InspectionCycleDto>(TreeGroupModelObject.InspectionCycleGuid.Value) : null;

            this.LocationDto = TreeGroupModelObject.LocationGuid.HasValue ? project.GetLookuptableValue<LocationDto>(TreeGroupModelObject.LocationGuid.Value) : null;

            this.SafetyExpectationDto = TreeGroupModelObject.SafetyExpectationGuid.HasValue ? project.GetLookuptableValue<SafetyExpectationDto>(TreeGroupModelObject.SafetyExpectationGuid.Value) : null;
        }

        private protected override void MapRelations(ProjectDto project)
        {
            base.MapRelations(project);

            foreach (var inventoryItemGroupSpecies in TreeGroupModelObject.InventoryItemGroupSpecies)
            {
                // Each stored species entry is wrapped together with the project, which the DTO
                // can use to resolve its own lookups.
                this.InventoryItemGroupSpeciesDtos.Add(new InventoryItemGroupSpeciesDto(inventoryItemGroupSpecies, project));
            }
        }


        #endregion
    }
}
