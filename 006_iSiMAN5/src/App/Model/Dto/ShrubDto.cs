/*
 * Wraps stored shrub and shrub group records as change-notifying objects that the UI can bind to,
 * and writes edits back to those records. Each object keeps its stored record as ModelObject.
 * MapFromModelObject copies plain values in, MapLookuptables turns the stored Guids into the
 * project's lookup objects, and MapRelations builds the group's species rows. MapToModelObject
 * writes values and lookup Guids back out. Setters ignore unchanged values and also raise
 * notifications for derived properties such as HasLocation, Species and DisplayText. Copy starts a
 * fresh record for a new inspection, and group species rows are matched to stored rows by Guid
 * when they are saved through a repository.
 */
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Repositories;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace iSiMAN5.App.Model.Dto
{
    /// <summary>
    /// A single shrub: its location is a point given by latitude and longitude, and its species is
    /// one PlantSpeciesDto.
    /// </summary>
    internal class ShrubDto : InventoryItemDto, IInventoryItemSingleDto
    {
        /// <summary>
        /// Null means the value was not recorded; HasLocation reads only latitude and longitude, so
        /// GpsHeight alone never gives a location.
        /// </summary>
        private decimal? gpsLatitude;
        private decimal? gpsLongitude;
        private decimal? gpsHeight;
        private decimal? groupCanopyCoverage;

        /// <summary>
        /// Lookup references are resolved from stored Guids in MapLookuptables and written back as
        /// Guids in MapToModelObject.
        /// </summary>
        private PlantSpeciesDto plantSpeciesDto;
        private ShrubDamageDto shrubDamageDto;
        private ShrubHeightClassDto shrubHeightClassDto;
        private ShrubTypeDto shrubTypeDto;

        /// <summary>
        /// When PlantSpeciesDto is replaced, the constructor subscribes through the weak-event
        /// PropertyChangedEventManager to the new species' DisplayText. Renaming a species then
        /// refreshes Species without the species object keeping this DTO alive.
        /// </summary>
        public ShrubDto(Shrub shrub) : base(shrub)
        {
            // Runs on every property change of this object but acts only when PlantSpeciesDto
            // changes, including the assignment made in MapLookuptables.
            this.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(this.PlantSpeciesDto))
                {
                    // Clearing the species adds no handler, and Species then returns null.
                    if(this.PlantSpeciesDto != null)
                    {
                        PropertyChangedEventManager.AddHandler(this.PlantSpeciesDto, this.PlantSpeciesDto_PropertyChanged, nameof(this.PlantSpeciesDto.DisplayText));
                    }
                }
            };
        }

        /// <summary>
        /// The as-cast gives null when ModelObject is not a Shrub; every mapping method below reads
        /// through this property.
        /// </summary>
        public Shrub ShrubModelObject => this.ModelObject as Shrub;

        /// <summary>
        /// Derived from the species' DisplayText, so it is raised from both the PlantSpeciesDto
        /// setter and the DisplayText handler.
        /// </summary>
        public override string Species => this.PlantSpeciesDto?.DisplayText;
        
        public override InventoryItemTypes Type => InventoryItemTypes.Shrub;

        /// <summary>
        /// Both coordinates are required; for example latitude 48.2 with longitude null gives
        /// false.
        /// </summary>
        public override bool HasLocation => this.GpsLatitude.HasValue && this.GpsLongitude.HasValue;

        public decimal? GpsLatitude
        {
            get => this.gpsLatitude;
            set
            {
                // Equals compares the boxed decimal values, so 1.0m and 1.00m count as equal and
                // raise nothing, and null to null also returns early.
                if (Equals(this.GpsLatitude, value))
                {
                    return;
                }

                this.gpsLatitude = value;
                // HasLocation is computed and has no setter of its own, so only the coordinate
                // setters can tell bindings it changed.
                this.OnPropertyChanged(nameof(this.HasLocation));
                this.OnPropertyChanged(nameof(this.GpsLatitude));
            }
        }

        public decimal? GpsLongitude
        {
            get => this.gpsLongitude;
            set
            {
                if (Equals(this.GpsLongitude, value))
                {
                    return;
                }

                this.gpsLongitude = value;
                this.OnPropertyChanged(nameof(this.HasLocation));
                this.OnPropertyChanged(nameof(this.GpsLongitude));
            }
        }

        public decimal? GpsHeight
        {
            get => this.gpsHeight;
            set
            {
                if (Equals(this.GpsHeight, value))
                {
                    return;
                }

                this.gpsHeight = value;
                this.OnPropertyChanged(nameof(this.GpsHeight));
            }
        }

        public decimal? GroupCanopyCoverage
        {
            get => this.groupCanopyCoverage;
            set
            {
                if (Equals(this.GroupCanopyCoverage, value))
                {
                    return;
                }

                this.groupCanopyCoverage = value;
                this.OnPropertyChanged(nameof(this.GroupCanopyCoverage));
            }
        }

        public PlantSpeciesDto PlantSpeciesDto
        {
            get => this.plantSpeciesDto;
            set
            {
                if (Equals(this.plantSpeciesDto, value))
                {
                    return;
                }

                this.plantSpeciesDto = value;
                // Species is raised as well because it is read from the new species object.
                this.OnPropertyChanged(nameof(this.Species));
                this.OnPropertyChanged(nameof(this.PlantSpeciesDto));
            }
        }

        public ShrubDamageDto ShrubDamageDto
        {
            get => this.shrubDamageDto;
            set
            {
                if (Equals(this.shrubDamageDto, value))
                {
                    return;
                }

                this.shrubDamageDto = value;
                this.OnPropertyChanged(nameof(this.ShrubDamageDto));
            }
        }

        public ShrubHeightClassDto ShrubHeightClassDto
        {
            get => this.shrubHeightClassDto;
            set
            {
                if (Equals(this.shrubHeightClassDto, value))
                {
                    return;
                }

                this.shrubHeightClassDto = value;
                this.OnPropertyChanged(nameof(this.ShrubHeightClassDto));
            }
        }

        public ShrubTypeDto ShrubTypeDto
        {
            get => this.shrubTypeDto;
            set
            {
                if (Equals(this.shrubTypeDto, value))
                {
                    return;
                }

                this.shrubTypeDto = value;
                this.OnPropertyChanged(nameof(this.ShrubTypeDto));
            }
        }

        /// <summary>
        /// Fills this DTO from the stored shrub through MapTo; the lookup references are not set
        /// here but by MapLookuptables.
        /// </summary>
        public override void MapFromModelObject() => this.ShrubModelObject.MapTo(this);

        /// <summary>
        /// Runs the base mapping first, then MapTo for plain values, then writes each lookup Guid
        /// explicitly. A cleared lookup writes a null Guid, which removes the stored link, and
        /// these assignments come last so they are the values the record ends up with.
        /// </summary>
        public override void MapToModelObject()
        {
            base.MapToModelObject();
            this.MapTo(this.ShrubModelObject);
            this.ShrubModelObject.AmenityValueGuid = this.AmenityValueDto?.Guid;
            this.ShrubModelObject.HabitatGuid = this.HabitatDto?.Guid;
            this.ShrubModelObject.HabitatValueGuid = this.HabitatValueDto?.Guid;
            this.ShrubModelObject.InspectionCycleGuid = this.InspectionCycleDto?.Guid;
            this.ShrubModelObject.PlantSpeciesGuid = this.PlantSpeciesDto?.Guid;
            this.ShrubModelObject.ShrubDamageGuid = this.ShrubDamageDto?.Guid;
            this.ShrubModelObject.ShrubHeightClassGuid = this.ShrubHeightClassDto?.Guid;
            this.ShrubModelObject.ShrubTypeGuid = this.ShrubTypeDto?.Guid;
        }

        /// <summary>
        /// Starts a new record with a new Guid and an empty Shrub. It keeps the project, level and
        /// species, takes number and tag from the caller, and sets both inspectors from the
        /// settings; location, damage, height class, type and coverage are left empty.
        /// </summary>
        public override InventoryItemDto Copy(int number, string tag)
        {
            var shrub = new ShrubDto(new Shrub())
            {
                Guid = Guid.NewGuid(),
                ProjectGuid = this.ProjectGuid,
                LevelGuid = this.LevelGuid,
                Number = number,
                Tag = tag,
                Inspector = Program.Settings.Inspector,
                FirstInspector = Program.Settings.Inspector,
                PlantSpeciesDto = this.PlantSpeciesDto
            };
            // The chained assignment reads DateTime.Now once, so both dates hold exactly the same
            // instant.
            shrub.FirstInspectionDate = shrub.InspectionDate = DateTime.Now;

            return shrub;
        }

        #region Privat methods

        /// <summary>
        /// Each stored Guid is looked up in the project's lookup tables; a null Guid gives a null
        /// reference without calling the project at all.
        /// </summary>
        private protected override void MapLookuptables(ProjectDto project)
        {
            // Apply all saved lookup values.
            this.AmenityValueDto = this.ShrubModelObject.AmenityValueGuid == null ? null : project.GetLookuptableValue<AmenityValueDto>(
                        this.ShrubModelObject.AmenityValueGuid.Value);
            this.HabitatDto = this.ShrubModelObject.HabitatGuid == null ? null : project.GetLookuptableValue<HabitatDto>(
                        this.ShrubModelObject.HabitatGuid.Value);
            this.HabitatValueDto = this.ShrubModelObject.HabitatValueGuid == null ? null : project.GetLookuptableValue<HabitatValueDto>(
                        this.ShrubModelObject.HabitatValueGuid.Value);
            this.InspectionCycleDto = this.ShrubModelObject.InspectionCycleGuid == null ? null : project.GetLookuptableValue<InspectionCycleDto>(
                        this.ShrubModelObject.InspectionCycleGuid.Value);
            this.PlantSpeciesDto = this.ShrubModelObject.PlantSpeciesGuid == null ? null : project.GetLookuptableValue<PlantSpeciesDto>(
                        this.ShrubModelObject.PlantSpeciesGuid.Value);
            this.ShrubDamageDto = this.ShrubModelObject.ShrubDamageGuid == null ? null : project.GetLookuptableValue<ShrubDamageDto>(
                        this.ShrubModelObject.ShrubDamageGuid.Value);
            this.ShrubHeightClassDto = this.ShrubModelObject.ShrubHeightClassGuid == null ? null : project.GetLookuptableValue<ShrubHeightClassDto>(
                        this.ShrubModelObject.ShrubHeightClassGuid.Value);
            this.ShrubTypeDto = this.ShrubModelObject.ShrubTypeGuid == null ? null : project.GetLookuptableValue<ShrubTypeDto>(
                        this.ShrubModelObject.ShrubTypeGuid.Value);
        }

        /// <summary>
        /// A single shrub has no child rows, so only the base relations are mapped.
        /// </summary>
        private protected override void MapRelations(ProjectDto project) => base.MapRelations(project);

        #endregion

        #region Event handler

        /// <summary>
        /// Passes a species rename on as a Species change, so lists showing the species text
        /// refresh.
        /// </summary>
        private void PlantSpeciesDto_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.PlantSpeciesDto.DisplayText))
            {
                this.OnPropertyChanged(nameof(this.Species));
            }
        }

        #endregion
    }

    /// <summary>
    /// A group of shrubs: its location is a geometry string and its species mix is a list of rows,
    /// each holding a count and a share.
    /// </summary>
    internal class ShrubGroupDto : InventoryItemDto, IInventoryItemGroupDto
    {
        /// <summary>
        /// Any non-empty string counts as a location; the text itself is not checked.
        /// </summary>
        private string groupGeometry;
        private decimal? groupCanopyCoverage;
        private decimal? groupLength;
        private decimal? groupWidth;
        private GroupTypeDto groupTypeDto;
        private LocationDto locationDto;

        /// <summary>
        /// Starts as an empty list so MapRelations and Copy can add to it directly; Add on the list
        /// raises no notification, only replacing the list does.
        /// </summary>
        private List<InventoryItemGroupSpeciesDto> inventoryItemGroupSpeciesDtos = new List<InventoryItemGroupSpeciesDto>();

        public ShrubGroupDto(ShrubGroup shrubGroup) : base(shrubGroup)
        {
        }

        public ShrubGroup ShrubGroupModelObject => this.ModelObject as ShrubGroup;

        /// <summary>
        /// A fixed localized label for the type name, independent of the species rows.
        /// </summary>
        public override string Species => LocalizationHelper.GetLocalized(typeof(ShrubGroup).Name, true);

        public override InventoryItemTypes Type => InventoryItemTypes.ShrubGroup;

        /// <summary>
        /// An empty string gives false, the same as null.
        /// </summary>
        public override bool HasLocation => !string.IsNullOrEmpty(this.GroupGeometry);

        public string GroupGeometry
        {
            get => this.groupGeometry;
            set
            {
                // Ordinal comparison, so a change only in letter case still counts as a change and
                // notifies.
                if (string.Equals(this.groupGeometry, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.groupGeometry = value;
                this.OnPropertyChanged(nameof(this.HasLocation));
                this.OnPropertyChanged(nameof(this.GroupGeometry));
            }
        }

        public decimal? GroupCanopyCoverage
        {
            get => this.groupCanopyCoverage;
            set
            {
                if (Equals(this.GroupCanopyCoverage, value))
                {
                    return;
                }

                this.groupCanopyCoverage = value;
                this.OnPropertyChanged(nameof(this.GroupCanopyCoverage));
            }
        }

        public decimal? GroupLength
        {
            get => this.groupLength;
            set
            {
                if (Equals(this.GroupLength, value))
                {
                    return;
                }

                this.groupLength = value;
                this.OnPropertyChanged(nameof(this.GroupLength));
            }
        }

        public decimal? GroupWidth
        {
            get => this.groupWidth;
            set
            {
                if (Equals(this.GroupWidth, value))
                {
                    return;
                }

                this.groupWidth = value;
                this.OnPropertyChanged(nameof(this.GroupWidth));
            }
        }

        public GroupTypeDto GroupTypeDto
        {
            get => this.groupTypeDto;
            set
            {
                if (Equals(this.groupTypeDto, value))
                {
                    return;
                }

                this.groupTypeDto = value;
                this.OnPropertyChanged(nameof(this.GroupTypeDto));
            }
        }

        public LocationDto LocationDto
        {
            get => this.locationDto;
            set
            {
                if (Equals(this.locationDto, value))
                {
                    return;
                }

                this.locationDto = value;
                this.OnPropertyChanged(nameof(this.LocationDto));
            }
        }

        public List<InventoryItemGroupSpeciesDto> InventoryItemGroupSpeciesDtos
        {
            get => this.inventoryItemGroupSpeciesDtos;
            set
            {
                // List<T> compares by reference, so assigning the same instance does nothing,
                // while a new list with identical items still notifies.
                if (Equals(this.InventoryItemGroupSpeciesDtos, value))
                {
                    return;
                }

                this.inventoryItemGroupSpeciesDtos = value;
                this.OnPropertyChanged(nameof(this.InventoryItemGroupSpeciesDtos));
            }
        }

        /// <summary>
        /// Copies plain values from the stored group through MapTo; lookups and species rows are
        /// filled by MapLookuptables and MapRelations.
        /// </summary>
        public override void MapFromModelObject() => this.ShrubGroupModelObject.MapTo(this);

        /// <summary>
        /// Writes plain values and lookup Guids; the species rows are written only by the overload
        /// that takes a repository.
        /// </summary>
        public override void MapToModelObject()
        {
            base.MapToModelObject();
            this.MapTo(this.ShrubGroupModelObject);
            this.ShrubGroupModelObject.AmenityValueGuid = this.AmenityValueDto?.Guid;
            this.ShrubGroupModelObject.GroupTypeGuid = this.GroupTypeDto?.Guid;
            this.ShrubGroupModelObject.HabitatGuid = this.HabitatDto?.Guid;
            this.ShrubGroupModelObject.HabitatValueGuid = this.HabitatValueDto?.Guid;
            this.ShrubGroupModelObject.InspectionCycleGuid = this.InspectionCycleDto?.Guid;
            this.ShrubGroupModelObject.LocationGuid = this.LocationDto?.Guid;
        }

        /// <summary>
        /// Matches the species rows to the stored rows by Guid. A stored row with no DTO is deleted
        /// through the repository, a matched row is updated, and each DTO left over becomes a new
        /// row. For example, stored A and B with DTOs A and C means B is deleted, A is updated and
        /// C is added.
        /// </summary>
        public override void MapToModelObject(IRepository repository)
        {
            base.MapToModelObject(repository);

            // Map group species.
            var dtos = this.InventoryItemGroupSpeciesDtos.ToList();
            // Loops over a snapshot, so it keeps working whether or not Delete changes the stored
            // collection.
            foreach (var model in this.ShrubGroupModelObject.InventoryItemGroupSpecies.ToList())
            {
                var dto = dtos.Where(x => x.Guid == model.Guid).FirstOrDefault();
                if (dto == null)
                {
                    repository.Delete(model);
                }
                else
                {
                    dto.MapToModelObject(model);
                    // Removing the match leaves only unmatched DTOs for the insert loop below.
                    dtos.Remove(dto);
                }
            }
            foreach (var dto in dtos)
            {
                // The new row is linked to this group through InventoryItemGuid before the DTO's
                // values are copied onto it.
                var model = new InventoryItemGroupSpecies() { InventoryItemGuid = this.Guid };
                dto.MapToModelObject(model);
                this.ShrubGroupModelObject.InventoryItemGroupSpecies.Add(model);
            }
        }

        /// <summary>
        /// Starts a new group record the same way as the single shrub does. It carries over the
        /// species mix but not the geometry, dimensions, group type or location.
        /// </summary>
        public override InventoryItemDto Copy(int number, string tag)
        {
            var shrubGroup = new ShrubGroupDto(new ShrubGroup())
            {
                Guid = Guid.NewGuid(),
                ProjectGuid = this.ProjectGuid,
                LevelGuid = this.LevelGuid,
                Number = number,
                Tag = tag,
                Inspector = Program.Settings.Inspector,
                FirstInspector = Program.Settings.Inspector
            };
            shrubGroup.FirstInspectionDate = shrubGroup.InspectionDate = DateTime.Now;
            foreach (var item in this.InventoryItemGroupSpeciesDtos)
            {
                // Add new.
                shrubGroup.InventoryItemGroupSpeciesDtos.Add(new InventoryItemGroupSpeciesDto(null, null)
                {
                    PlantSpeciesDto = item.PlantSpeciesDto,
                    Count = 0
                });
            }

            return shrubGroup;
        }

        #region Privat methods

        /// <summary>
        /// Works like the shrub version, but resolves group type and location instead of species,
        /// damage, height class and type.
        /// </summary>
        private protected override void MapLookuptables(ProjectDto project)
        {
            // Apply all saved lookup values.
            this.AmenityValueDto = this.ShrubGroupModelObject.AmenityValueGuid == null ? null : project.GetLookuptableValue<AmenityValueDto>(
                        this.ShrubGroupModelObject.AmenityValueGuid.Value);
            this.GroupTypeDto = this.ShrubGroupModelObject.GroupTypeGuid == null ? null : project.GetLookuptableValue<GroupTypeDto>(
                        this.ShrubGroupModelObject.GroupTypeGuid.Value);
            this.HabitatDto = this.ShrubGroupModelObject.HabitatGuid == null ? null : project.GetLookuptableValue<HabitatDto>(
                        this.ShrubGroupModelObject.HabitatGuid.Value);
            this.HabitatValueDto = this.ShrubGroupModelObject.HabitatValueGuid == null ? null : project.GetLookuptableValue<HabitatValueDto>(
                        this.ShrubGroupModelObject.HabitatValueGuid.Value);
            this.InspectionCycleDto = this.ShrubGroupModelObject.InspectionCycleGuid == null ? null : project.GetLookuptableValue<InspectionCycleDto>(
                        this.ShrubGroupModelObject.InspectionCycleGuid.Value);
            this.LocationDto = this.ShrubGroupModelObject.LocationGuid == null ? null : project.GetLookuptableValue<LocationDto>(
                        this.ShrubGroupModelObject.LocationGuid.Value);
        }

        /// <summary>
        /// Adds one row DTO per stored row, each resolving its species against the project; rows
        /// are appended to whatever the list already holds.
        /// </summary>
        private protected override void MapRelations(ProjectDto project)
        {
            base.MapRelations(project);

            // Map group species.
            foreach (var model in this.ShrubGroupModelObject.InventoryItemGroupSpecies)
            {
                this.InventoryItemGroupSpeciesDtos.Add(new InventoryItemGroupSpeciesDto(model, project));
            }
        }

        #endregion
    }

    /// <summary>
    /// One species in a group, with its count and share. DisplayText joins the species name with
    /// both numbers and refreshes when any of them changes.
    /// </summary>
    public class InventoryItemGroupSpeciesDto : BaseModelDto<InventoryItemGroupSpecies>
    {
        private int? count;
        private decimal percentage;
        /// <summary>
        /// Loaded from the record and used only to resolve PlantSpeciesDto; writing back takes the
        /// Guid from PlantSpeciesDto instead.
        /// </summary>
        private Guid plantSpeciesGuid;
        private PlantSpeciesDto plantSpeciesDto;

        /// <summary>
        /// Raises DisplayText and subscribes weakly to the new species' DisplayText whenever
        /// PlantSpeciesDto is replaced. With a record it maps from it, and the species is resolved
        /// only when a project is passed.
        /// </summary>
        public InventoryItemGroupSpeciesDto(InventoryItemGroupSpecies groupSpecies, ProjectDto project = null) : base(groupSpecies)
        {
            this.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(this.PlantSpeciesDto))
                {
                    this.OnPropertyChanged(nameof(DisplayText));
                    if (e.PropertyName == nameof(this.PlantSpeciesDto))
                    {
                        if (this.PlantSpeciesDto != null)
                        {
                            PropertyChangedEventManager.AddHandler(this.PlantSpeciesDto, this.PlantSpeciesDto_PropertyChanged, nameof(this.PlantSpeciesDto.DisplayText));
                        }
                    }
                }
            };
            // Copy passes null here, so all values keep their defaults until they are set.
            if (groupSpecies != null)
            {
                this.MapFromGroupSpecies(project);
            }
        }

        public int? Count
        {
            get => this.count;
            set
            {
                if (Equals(this.Count, value))
                {
                    return;
                }

                this.count = value;
                this.OnPropertyChanged(nameof(this.DisplayText));
                this.OnPropertyChanged(nameof(this.Count));
            }
        }

        public decimal Percentage
        {
            get => this.percentage;
            set
            {
                if (Equals(this.percentage, value))
                {
                    return;
                }

                this.percentage = value;
                this.OnPropertyChanged(nameof(this.DisplayText));
                this.OnPropertyChanged(nameof(this.Percentage));
            }
        }

        /// <summary>
        /// Percentage is a fraction that P multiplies by 100. For example, species Box, Count 12
        /// and Percentage 0.25 gives Box (12 plus the localized Pieces word, 25.00 %) in en-US. A
        /// null Count leaves an empty gap and a null species leaves only the bracket.
        /// </summary>
        public string DisplayText => (this.PlantSpeciesDto == null ? "" : this.PlantSpeciesDto.DisplayText) +
            $" ({this.Count} " + LocalizationHelper.GetLocalized("Pieces", true) + $", {this.Percentage:P})";

        public Guid PlantSpeciesGuid
        {
            get => this.plantSpeciesGuid;
            set
            {
                if (Equals(this.plantSpeciesGuid, value))
                {
                    return;
                }

                this.plantSpeciesGuid = value;
                this.OnPropertyChanged(nameof(this.PlantSpeciesGuid));
            }
        }

        public PlantSpeciesDto PlantSpeciesDto
        {
            get => this.plantSpeciesDto;
            set
            {
                if (Equals(this.plantSpeciesDto, value))
                {
                    return;
                }

                this.plantSpeciesDto = value;
                this.OnPropertyChanged(nameof(this.DisplayText));
                this.OnPropertyChanged(nameof(this.PlantSpeciesDto));
            }
        }

        /// <summary>
        /// The species link is written from PlantSpeciesDto.Guid, so picking a different species
        /// object in the UI is what reaches the record.
        /// </summary>
        public override void MapToModelObject()
        {
            base.MapToModelObject();
            this.ModelObject.PlantSpeciesGuid = this.PlantSpeciesDto.Guid;
        }

        /// <summary>
        /// Copies the stored values first so that PlantSpeciesGuid is available to resolve the
        /// species. Without a project, PlantSpeciesDto stays null and DisplayText shows only the
        /// numbers.
        /// </summary>
        private void MapFromGroupSpecies(ProjectDto project)
        {
            this.MapFromModelObject();
            if (project != null)
            {
                this.PlantSpeciesDto = project.GetLookuptableValue<PlantSpeciesDto>(this.PlantSpeciesGuid);
            }
        }

        #region Event handler

        /// <summary>
        /// Passes a species rename on as a DisplayText change of this row.
        /// </summary>
        private void PlantSpeciesDto_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.PlantSpeciesDto.DisplayText))
            {
                this.OnPropertyChanged(nameof(this.DisplayText));
            }
        }
        #endregion
    }
}
