/*
 * Wraps one stored plant record (tree, tree group, shrub or shrub group) for data binding and
 * moves its data in both directions. Create picks the subclass DTO for a model and maps its scalar
 * values, then its lookup values, and, on a full load, its notes, custom field values and works.
 * CreatePartial and FromDataTable build lighter DTOs with no model behind them, either from a few
 * known values or from query rows. Edits go into change-notifying properties, a note dictionary
 * and the custom field and work lists. MapToModelObject writes notes and custom fields back into
 * the model, and its repository overload also reconciles works and registers new worker names.
 */
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.Data.Repositories;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace iSiMAN5.App.Model.Dto
{
    /// <summary>
    /// Subclasses supply the species text, item type, location flag, copying and lookup mapping.
    /// Everything that does not depend on the type is handled here.
    /// </summary>
    public abstract class InventoryItemDto : BaseModelDto<InventoryItem>
    {
        private bool _isSelected;
        private bool _hasImage;
        private int _number;
        private string _tag;
        private decimal? _height;
        private int? _totalResult;
        private DateTime? _inspectionDate;
        private DateTime? _firstInspectionDate;
        private string _fellingDate;
        /// <summary>
        /// Notes are keyed by the name of the property they annotate. MapRelations or SetNote fill
        /// the dictionary, and MapToModelObject writes it back. A key may hold a null or blank
        /// value.
        /// </summary>
        private readonly Dictionary<string,string> _notes = new Dictionary<string,string>();
        private string _comments;
        private string _inspector;
        private string _firstInspector;
        private int? _vigor;
        private int? _plantingYear;
        private int? _age;
        private int? _ecoValue;
        private decimal? _moneyValue;
        private RecordStates _recordState;
        private Guid _projectGuid;
        private Guid _levelGuid;
        private AmenityValueDto _amenityValueDto;
        private HabitatDto _habitatDto;
        private HabitatValueDto _habitatValueDto;
        private InspectionCycleDto _inspectionCycleDto;
        /// <summary>
        /// Both lists start empty so that MapRelations and FromDataTable can add to them directly.
        /// They stay empty unless a full load or query rows fill them.
        /// </summary>
        private List<InventoryItemUdfDataDto> _udfDataDtos = new List<InventoryItemUdfDataDto>();
        private List<WorkDto> _workDtos = new List<WorkDto>();

        /// <summary>
        /// The model may be null, which is what CreatePartial and FromDataTable pass. In that case
        /// only the values those methods set afterwards are present.
        /// </summary>
        protected InventoryItemDto(InventoryItem inventoryItem) : base(inventoryItem)
        {

        }

        #region Properties

        public abstract string Species { get; }

        public abstract InventoryItemTypes Type { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Each setter returns early on an equal value, so bindings get PropertyChanged
                // only on a real change. The other setters follow the same pattern.
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public abstract bool HasLocation { get; }

        /// <summary>
        /// For each of the four types, exactly one of IsSingle and IsGroup is true.
        /// </summary>
        public bool IsSingle => Type == InventoryItemTypes.Tree || Type == InventoryItemTypes.Shrub;

        public bool IsGroup => Type == InventoryItemTypes.TreeGroup || Type == InventoryItemTypes.ShrubGroup;
        
        /// <summary>
        /// True from 4 upward: a TotalResult of 4 or 5 gives true, while 3 or null gives false.
        /// This property has no backing field, so the TotalResult setter raises its notification.
        /// </summary>
        public bool TotalResultAlert => TotalResult.HasValue && TotalResult.Value >= 4;

        /// <summary>
        /// Only works without a DoneDate count, and the result is the largest priority Code by the
        /// default string ordering. With no open works, Max over strings returns null. Each open
        /// work must carry a PriorityDto. The WorkDtos setter raises this notification, but adding
        /// to the list in place does not.
        /// </summary>
        public string HighestOpenedWorkPriority => WorkDtos.Where(x => x.DoneDate == null).Max(x => x.PriorityDto.Code);

        public bool HasImage
        {
            get => _hasImage;
            set
            {
                if (_hasImage == value)
                {
                    return;
                }

                _hasImage = value;
                OnPropertyChanged();
            }
        }

        public int Number
        {
            get => _number;
            set
            {
                if (_number == value)
                {
                    return;
                }

                _number = value;
                OnPropertyChanged();
            }
        }

        public string Tag
        {
            get => _tag;
            set
            {
                // The comparison is ordinal, so a change in letter case counts as a change and
                // raises a notification.
                if (string.Equals(_tag, value, StringComparison.Ordinal))
                {
                    return;
                }

                _tag = value;
                OnPropertyChanged();
            }
        }

        public decimal? Height
        {
            get => _height;
            set
            {
                if (Height == value)
                {
                    return;
                }

                _height = value;
                OnPropertyChanged();
            }
        }

        public int? TotalResult
        {
            get => _totalResult;
            set
            {
                if (TotalResult == value)
                {
                    return;
                }

                _totalResult = value;
                // The derived alert flag is notified together with TotalResult itself, because its
                // value follows from it.
                OnPropertyChanged(nameof(TotalResultAlert));
                OnPropertyChanged();
            }
        }

        public DateTime? InspectionDate
        {
            get => _inspectionDate;
            set
            {
                if (InspectionDate == value)
                {
                    return;
                }

                _inspectionDate = value;
                OnPropertyChanged();
            }
        }

        public DateTime? FirstInspectionDate
        {
            get => _firstInspectionDate;
            set
            {
                if (FirstInspectionDate == value)
                {
                    return;
                }

                _firstInspectionDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Held as free text, unlike the two inspection dates, which are nullable DateTime values.
        /// </summary>
        public string FellingDate
        {
            get => _fellingDate;
            set
            {
                if (string.Equals(_fellingDate, value, StringComparison.Ordinal))
                {
                    return;
                }

                _fellingDate = value;
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }

        public string Inspector
        {
            get => _inspector;
            set
            {
                if (string.Equals(_inspector, value, StringComparison.Ordinal))
                {
                    return;
                }

                _inspector = value;
                OnPropertyChanged();
            }
        }

        public string FirstInspector
        {
            get => _firstInspector;
            set
            {
                if (string.Equals(_firstInspector, value, StringComparison.Ordinal))
                {
                    return;
                }

                _firstInspector = value;
                OnPropertyChanged();
            }
        }

        public int? Vigor
        {
            get => _vigor;
            set
            {
                if (Vigor == value)
                {
                    return;
                }

                _vigor = value;
                OnPropertyChanged();
            }
        }

        public int? PlantingYear
        {
            get => _plantingYear;
            set
            {
                if (PlantingYear == value)
                {
                    return;
                }

                _plantingYear = value;
                OnPropertyChanged();
            }
        }

        public int? Age
        {
            get => _age;
            set
            {
                if (Age == value)
                {
                    return;
                }

                _age = value;
                OnPropertyChanged();
            }
        }

        public int? EcoValue
        {
            get => _ecoValue;
            set
            {
                if (EcoValue == value)
                {
                    return;
                }

                _ecoValue = value;
                OnPropertyChanged();
            }
        }

        public decimal? MoneyValue
        {
            get => _moneyValue;
            set
            {
                if (MoneyValue == value)
                {
                    return;
                }

                _moneyValue = value;
                OnPropertyChanged();
            }
        }

        public RecordStates RecordState
        {
            get => _recordState;
            set
            {
                if (_recordState == value)
                {
                    return;
                }

                _recordState = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CreatePartial and FromDataTable set this from the owning project.
        /// MapToModelObject(IRepository) uses it to scope worker lookups and inserts.
        /// </summary>
        public Guid ProjectGuid
        {
            get => _projectGuid;
            set
            {
                if (_projectGuid == value)
                {
                    return;
                }

                _projectGuid = value;
                OnPropertyChanged();
            }
        }

        public Guid LevelGuid
        {
            get => _levelGuid;
            set
            {
                if (_levelGuid == value)
                {
                    return;
                }

                _levelGuid = value;
                OnPropertyChanged();
            }
        }

        public AmenityValueDto AmenityValueDto
        {
            get => _amenityValueDto;
            set
            {
                // object.Equals treats null on both sides as equal. Otherwise the DTO type's own
                // Equals decides, which is reference equality unless it is overridden.
                if (Equals(_amenityValueDto, value))
                {
                    return;
                }

                _amenityValueDto = value;
                OnPropertyChanged();
            }
        }

        public HabitatDto HabitatDto
        {
            get => _habitatDto;
            set
            {
                if (Equals(_habitatDto, value))
                {
                    return;
                }

                _habitatDto = value;
                OnPropertyChanged();
            }
        }

        public HabitatValueDto HabitatValueDto
        {
            get => _habitatValueDto;
            set
            {
                if (Equals(_habitatValueDto, value))
                {
                    return;
                }

                _habitatValueDto = value;
                OnPropertyChanged();
            }
        }

        public InspectionCycleDto InspectionCycleDto
        {
            get => _inspectionCycleDto;
            set
            {
                if (Equals(_inspectionCycleDto, value))
                {
                    return;
                }

                _inspectionCycleDto = value;
                OnPropertyChanged();
            }
        }

        public List<InventoryItemUdfDataDto> UdfDataDtos
        {
            get => _udfDataDtos;
            // The setter is private: callers change the entries of this list, not the list itself.
            private set
            {
                if (Equals(UdfDataDtos, value))
                {
                    return;
                }

                _udfDataDtos = value;
                OnPropertyChanged();
            }
        }

        public List<WorkDto> WorkDtos
        {
            get => _workDtos;
            set 
            {
                // List equality is by reference, so assigning the same list after changing its
                // contents raises nothing. Assign a new list to refresh HighestOpenedWorkPriority.
                if (Equals(WorkDtos, value))
                {
                    return;
                }

                _workDtos = value;
                OnPropertyChanged(nameof(HighestOpenedWorkPriority));
                OnPropertyChanged();
            }
        }
        #endregion

        public abstract InventoryItemDto Copy(int number, string tag);

        /// <summary>
        /// Swaps in a new model and re-reads its values and lookups. It does not call MapRelations,
        /// so the notes, custom field values and works held in this DTO stay as they are.
        /// </summary>
        public void UpdateModel(InventoryItem modelObject, ProjectDto project)
        {
            ModelObject = modelObject;
            MapFromModelObject();
            MapLookuptables(project);
        }

        public string GetNote(string propertyName)
        {
            // Returns null both for an absent key and for a key stored with a null value.
            return !_notes.ContainsKey(propertyName) ? null : _notes[propertyName];
        }

        /// <summary>
        /// Only the dictionary changes here; the model receives the note when MapToModelObject
        /// runs.
        /// </summary>
        public void SetNote(string propertyName, string noteValue)
        {
            if (_notes.ContainsKey(propertyName))
            {
                _notes[propertyName] = noteValue;
            }
            else
            {
                _notes.Add(propertyName, noteValue);
            }
        }

        /// <summary>
        /// Handles notes and custom fields only. Works need a repository and are handled by the
        /// overload below, which calls this method first.
        /// </summary>
        public override void MapToModelObject()
        {
            #region Map Notes

            foreach (string propertyName in _notes.Keys)
            {
                // An existing stored note is always overwritten, even with null or blank text, so
                // clearing a note keeps its row with an empty value. A new note row is created
                // only for non-blank text: SetNote("Height", " ") with no stored note adds
                // nothing.
                InventoryItemNote itemNote = ModelObject.InventoryItemNotes.Where(x => x.PropertyName == propertyName).FirstOrDefault();
                string noteValue = _notes[propertyName];

                if (itemNote != null)
                {
                    itemNote.Note = noteValue;
                }
                else if (!string.IsNullOrWhiteSpace(noteValue))
                {
                    ModelObject.InventoryItemNotes.Add(new InventoryItemNote
                    {
                        InventoryItemGuid = Guid,
                        PropertyName = propertyName,
                        Note = noteValue
                    });
                }
            }
            #endregion

            #region Map Udf Data

            foreach (InventoryItemUdfDataDto udfData in UdfDataDtos)
            {
                // The stored value is matched by its custom field setting's Guid, and only the
                // first match is used.
                InventoryItemUdfData model = ModelObject.UdfData.Where(x => x.UdfSettingsGuid == udfData.UdfSettings.Guid).FirstOrDefault();
                
                // A missing row is created only when there is a value. An existing row is updated
                // even if the value is now empty.
                if (model == null && !string.IsNullOrEmpty(udfData.Value))
                {
                    model = new InventoryItemUdfData
                    {
                        InventoryItemGuid = Guid,
                        UdfSettingsGuid = udfData.UdfSettings.Guid,
                        Value = udfData.Value
                    };

                    // The new row is bound to the DTO before it is added to the model's
                    // collection.
                    udfData.UpdateModel(model);
                    ModelObject.UdfData.Add(model);
                }
                else if (model != null)
                {
                    udfData.MapToModelObject(model);
                }

                // For option-or-add fields, any non-empty value not yet among the project's options
                // is added as a new option. This needs ModelObject.Project and its settings to be
                // loaded. First throws if the project has no setting with this Guid.
                if (udfData.UdfSettings.Mode == UdfSettings.UdfSettingsModes.OptionOrAddCustom && !string.IsNullOrEmpty(udfData.Value))
                {
                    ProjectUdfSettings projectUdfSetting = ModelObject.Project.ProjectSettings.UdfSettings.First(x => x.Guid == udfData.UdfSettings.Guid);
                    if (projectUdfSetting.UdfOptions.Count(x => x.Value == udfData.Value) == 0)
                    {
                        projectUdfSetting.UdfOptions.Add(new UdfOption
                        {
                            UdfSettings = projectUdfSetting,
                            Value = udfData.Value
                        });
                    }
                }
            }
            #endregion

        }
        /// <summary>
        /// The order matters: notes and custom fields are written first, then works are reconciled
        /// against the model, and then collected worker names are registered.
        /// </summary>
        public virtual void MapToModelObject(IRepository repository)
        {
            MapToModelObject();

            #region Map Work

            // This is a working copy: matched DTOs are removed from it, leaving only new works,
            // while WorkDtos itself stays intact.
            List<WorkDto> workDtos = WorkDtos.ToList();
            List<string> workerNames = new List<string>();

            // The loop runs over a snapshot, so it is not affected if deleting a work changes
            // ModelObject.Works.
            foreach (Work model in ModelObject.Works.ToList())
            {
                WorkDto workDto = workDtos.FirstOrDefault(x => x.Guid == model.Guid);
                // A stored work with no DTO of the same Guid is no longer listed in WorkDtos, so
                // it is deleted through the repository.
                if (workDto == null)
                {
                    repository.Delete(model);
                }
                else
                {
                    // A worker name is collected only when it is non-empty and differs from the
                    // stored one. With model "A" and DTO "B", "B" is collected; with DTO "A" or an
                    // empty DTO value, nothing is.
                    if (!string.IsNullOrEmpty(workDto.Worker) && workDto.Worker != model.Worker)
                    {
                        workerNames.Add(workDto.Worker);
                    }

                    workDto.MapToModelObject(model);
                    workDtos.Remove(workDto);
                }
            }

            // What remains are DTOs without a stored work. Each gets a new Work tied to this
            // item's Guid, and any non-empty worker name is collected.
            foreach (WorkDto workDto in workDtos)
            {
                Work model = new Work { InventoryItemGuid = Guid };
                workDto.MapToModelObject(model);

                ModelObject.Works.Add(model);

                if (!string.IsNullOrEmpty(workDto.Worker))
                {
                    workerNames.Add(workDto.Worker);
                }
            }
            #endregion

            #region Add missed Workers

            // A Worker is inserted for each collected name that is not yet stored for this
            // project, matched by exact name.
            foreach (string workerName in workerNames)
            {
                if (repository.GetQueryable<Worker>().FirstOrDefault(x => x.ProjectGuid == ProjectGuid && x.Name == workerName) == null)
                {
                    repository.Insert(new Worker
                    {
                        ProjectGuid = ProjectGuid,
                        Name = workerName
                    });
                }
            }
            #endregion
        }

        /// <summary>
        /// Each type resolves its own lookup values from the project. Create and UpdateModel call
        /// this after MapFromModelObject.
        /// </summary>
        private protected abstract void MapLookuptables(ProjectDto project);

        /// <summary>
        /// Loads notes, custom field values and works. Only Create with fullLoad calls it, so
        /// lighter DTOs leave these empty.
        /// </summary>
        private protected virtual void MapRelations(ProjectDto project)
        {
            #region Notes

            foreach (InventoryItemNote itemNote in ModelObject.InventoryItemNotes)
            {
                // Add throws on a repeated key, so each PropertyName must occur only once per
                // item, and this must run only once per DTO.
                _notes.Add(itemNote.PropertyName, itemNote.Note);
            }
            #endregion

            #region Udf Data

            foreach (ProjectUdfSettingsDto udfSettings in project.UdfSettings)
            {
                // A custom field applies only if its setting enables this item's type. Every
                // applicable field gets a DTO even without a stored value; in that case
                // FirstOrDefault passes null as the model.
                if ((udfSettings.ForTree && Type == InventoryItemTypes.Tree) ||
                    (udfSettings.ForTreeGroup && Type == InventoryItemTypes.TreeGroup) ||
                    (udfSettings.ForShrub && Type == InventoryItemTypes.Shrub) ||
                    (udfSettings.ForShrubGroup && Type == InventoryItemTypes.ShrubGroup))
                {
                    UdfDataDtos.Add(new InventoryItemUdfDataDto(ModelObject.UdfData
                        .Where(x => x.UdfSettingsGuid == udfSettings.Guid)
                        .FirstOrDefault(), udfSettings));
                }
            }
            #endregion

            #region Works

            foreach (Work model in ModelObject.Works)
            {
                WorkDtos.Add(new WorkDto(model, project));
            }
            #endregion

        }
        /// <summary>
        /// Chooses the DTO subclass from the model's runtime type, then maps values, then lookups,
        /// then relations when fullLoad is set. The model must be one of the four types, because
        /// dto is used afterwards without a null check.
        /// </summary>
        public static InventoryItemDto Create(InventoryItem inventoryItem, ProjectDto project, bool fullLoad = false)
        {

            InventoryItemDto dto = null;

            if (inventoryItem is Tree tree)
            {
                dto = new TreeDto(tree);
            }
            else if (inventoryItem is TreeGroup treeGroup)
            {
                dto = new TreeGroupDto(treeGroup);
            }
            else if (inventoryItem is Shrub shrub)
            {
                dto = new ShrubDto(shrub);
            }
            else if (inventoryItem is ShrubGroup shrubGroup)
            {
                dto = new ShrubGroupDto(shrubGroup);
            }

            dto.MapFromModelObject();
            dto.MapLookuptables(project);

            if (fullLoad)
            {
                dto.MapRelations(project);
            }

            return dto;
        }

        /// <summary>
        /// Builds a DTO with no model from a few known values. Only single trees and shrubs get a
        /// species; for groups, plantSpeciesGuid is ignored. A null inspectionCycleGuid leaves the
        /// inspection cycle null.
        /// </summary>
        public static InventoryItemDto CreatePartial(ProjectDto project, InventoryItemTypes type, Guid guid, int number, string tag,
            DateTime? inspectionDate, Guid levelGuid, Guid? plantSpeciesGuid, Guid? inspectionCycleGuid, RecordStates recordState = RecordStates.Active)
        {
            InventoryItemDto dto = null;

            switch (type)
            {
                case InventoryItemTypes.Tree:
                    dto = new TreeDto(null)
                    {
                        PlantSpeciesDto = plantSpeciesGuid != null ? project.GetLookuptableValue<PlantSpeciesDto>(plantSpeciesGuid.Value) : null
                    };
                    break;
                case InventoryItemTypes.TreeGroup:
                    dto = new TreeGroupDto(null);
                    break;
                case InventoryItemTypes.Shrub:
                    dto = new ShrubDto(null)
                    {
                        PlantSpeciesDto = plantSpeciesGuid != null ? project.GetLookuptableValue<PlantSpeciesDto>(plantSpeciesGuid.Value) : null
                    };
                    break;
                case InventoryItemTypes.ShrubGroup:
                    dto = new ShrubGroupDto(null);
                    break;
            }

            // These values are set after the switch so all four types share them. The type must
            // match one of the four cases.
            dto.Guid = guid;
            dto.Number = number;
            dto.Tag = tag;
            dto.InspectionDate = inspectionDate;
            dto.ProjectGuid = project.Guid;
            dto.LevelGuid = levelGuid;
            dto.RecordState = recordState;

            dto.InspectionCycleDto = inspectionCycleGuid != null ? project.GetLookuptableValue<InspectionCycleDto>(inspectionCycleGuid.Value) : null;

            return dto;
        }

        /// <summary>
        /// Builds one partial DTO per row. The columns Type, PlantSpeciesGuid, Guid, Number, Tag,
        /// LevelGuid, RecordState and TotalResult are always read; the others are read only when
        /// present. The optional tables add the image flag and open-work data through relations in
        /// the same DataSet.
        /// </summary>
        public static List<InventoryItemDto> FromDataTable(DataTable data, ProjectDto project, DataTable workData = null, DataTable attachmentsData = null)
        {
            List<InventoryItemDto> dtos = new List<InventoryItemDto>();

            foreach (DataRow row in data.Rows)
            {
                InventoryItemDto dto = null;
                // Type decides which subclass is built. The species is read for every row but used
                // only for single trees and shrubs, and Cabling is used only for trees.
                InventoryItemTypes type = row["Type"].ConvertDbValue<InventoryItemTypes>();
                Guid? plantSpeciesGuid = row["PlantSpeciesGuid"].ConvertDbValue<Guid?>();

                if (type == InventoryItemTypes.Tree)
                {
                    dto = new TreeDto(null)
                    {
                        PlantSpeciesDto = plantSpeciesGuid != null ? project.GetLookuptableValue<PlantSpeciesDto>(plantSpeciesGuid.Value) : null
                    };

                    TreeDto treeDto = (dto as TreeDto);

                    // Optional columns let queries that select fewer fields use this same method.
                    // A missing column leaves the property at its default.
                    if (data.Columns.Contains("Cabling"))
                    {
                        treeDto.Cabling = row["Cabling"].ConvertDbValue<bool?>();
                    }

                    if (data.Columns.Contains("GpsLatitude"))
                    {
                        treeDto.GpsLatitude = row["GpsLatitude"].ConvertDbValue<decimal?>();
                    }

                    if (data.Columns.Contains("GpsLongitude"))
                    {
                        treeDto.GpsLongitude = row["GpsLongitude"].ConvertDbValue<decimal?>();
                    }
                }
                else if (type == InventoryItemTypes.TreeGroup)
                {
                    dto = new TreeGroupDto(null);

                    TreeGroupDto treeGroupDto = (dto as TreeGroupDto);

                    if (data.Columns.Contains("GroupGeometry"))
                    {
                        treeGroupDto.GroupGeometry = row["GroupGeometry"].ConvertDbValue<string>();
                    }
                }
                else if (type == InventoryItemTypes.Shrub)
                {
                    dto = new ShrubDto(null)
                    {
                        PlantSpeciesDto = plantSpeciesGuid != null ? project.GetLookuptableValue<PlantSpeciesDto>(plantSpeciesGuid.Value) : null
                    };

                    ShrubDto shrubDto = (dto as ShrubDto);
                    if (data.Columns.Contains("GpsLatitude"))
                    {
                        shrubDto.GpsLatitude = row["GpsLatitude"].ConvertDbValue<decimal?>();
                    }

                    if (data.Columns.Contains("GpsLongitude"))
                    {
                        shrubDto.GpsLongitude = row["GpsLongitude"].ConvertDbValue<decimal?>();
                    }
                }
                else if (type == InventoryItemTypes.ShrubGroup)
                {
                    dto = new ShrubGroupDto(null);

                    ShrubGroupDto shrubGroupDto = (dto as ShrubGroupDto);

                    if (data.Columns.Contains("GroupGeometry"))
                    {
                        shrubGroupDto.GroupGeometry = row["GroupGeometry"].ConvertDbValue<string>();
                    }
                }
                
                dto.Guid = row["Guid"].ConvertDbValue<Guid>();
                dto.Number = row["Number"].ConvertDbValue<int>();
                dto.Tag = row["Tag"].ConvertDbValue<string>();
                // The project guid comes from the argument, not from the row.
                dto.ProjectGuid = project.Guid;
                dto.LevelGuid = row["LevelGuid"].ConvertDbValue<Guid>();
                dto.RecordState = row["RecordState"].ConvertDbValue<RecordStates>();
                dto.TotalResult = row["TotalResult"].ConvertDbValue<int?>();

                if (data.Columns.Contains("InspectionDate"))
                {
                    dto.InspectionDate = row["InspectionDate"].ConvertDbValue<DateTime?>();
                }

                // Requires a DataSet relation named "Attachment" from the item table to the
                // attachments table. GetChildRows resolves it through the row's own DataSet, so
                // both tables must belong to it. HasImage becomes true if any related row has
                // DataType Foto; without the relation, HasImage stays false.
                if (attachmentsData != null &&
                    attachmentsData.DataSet != null &&
                    attachmentsData.DataSet.Relations.Contains("Attachment") &&
                    attachmentsData.Columns.Contains("DataType"))
                {
                    var relatedRows = row.GetChildRows("Attachment");
                    dto.HasImage = relatedRows.Any(x => x["DataType"].ConvertDbValue<Data.Models.Attachment.AttachmentDataTypes>() == Data.Models.Attachment.AttachmentDataTypes.Image);
                }

                // Only Guid, DoneDate and priority are filled, which is what
                // HighestOpenedWorkPriority reads, so these works are not full records. A null
                // PriorityGuid is passed to GetLookuptableValue unchanged.
                if (workData != null && 
                    workData.DataSet != null && 
                    workData.DataSet.Relations.Contains("Work") &&
                    workData.Columns.Contains("PriorityGuid") &&
                    workData.Columns.Contains("Guid") &&
                    workData.Columns.Contains("DoneDate"))
                {
                    var relatedRows = row.GetChildRows("Work");
                    foreach (DataRow workRow in relatedRows)
                    {
                        Guid? priorityGuid = workRow["PriorityGuid"].ConvertDbValue<Guid?>();
                        PriorityDto priorityDto = project.GetLookuptableValue<PriorityDto>(priorityGuid);

                        // The work DTO is constructed with a null model, so only the three values
                        // set here are present.
                        WorkDto workDto = new WorkDto(null, project)
                        {
                            Guid = workRow["Guid"].ConvertDbValue<Guid>(),
                            DoneDate = workRow["DoneDate"].ConvertDbValue<DateTime?>(),
                            PriorityDto = priorityDto
                        };

                        // The work is added to the list in place, so no change notification is
                        // raised for WorkDtos or HighestOpenedWorkPriority.
                        dto.WorkDtos.Add(workDto);
                    }
                }

                dtos.Add(dto);
            }

            return dtos;
        }
    }
}
