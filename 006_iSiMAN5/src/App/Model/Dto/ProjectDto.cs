/*
 * Wraps a Project entity for the WPF layer. Scalar properties raise change notifications, and
 * MapFromModelObject and MapToModelObject copy data between the DTO and the entity, turning the
 * four comma-separated mandatory-field strings into lists and back. The constructor registers one
 * lookup table per DTO type in a type-keyed dictionary that every lookup accessor reads. Level and
 * UDF settings are built from the entity on first access, or up front by CreateFull, which also
 * starts loading the lookup table caches on a background task. Map settings are read from and
 * written back to the entity as XML.
 */
using ExtendedXmlSerializer.Configuration;
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.App.Model.Settings.Map;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
using log4net;
using NaturalSort.Extension;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace iSiMAN5.App.Model.Dto
{
	public class ProjectDto : BaseModelDto<Project>
	{
		/// <summary>
		/// Logger for this type; only GetMapSettings uses it, when stored map settings cannot be
		/// deserialized.
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Culture-aware natural ordering, so embedded numbers compare by value: "Item 2" sorts
		/// before "Item 10", where plain string order would put "Item 10" first.
		/// </summary>
		private static readonly IComparer<string> _comparer = System.StringComparer.CurrentCulture.WithNaturalSort();

		private string _name;
		private string _code;
		private DateTime _createdDate;
		private DateTime? _lastOpenedDate;
		private string _description;
		private int? _elevation;
		private string _comments;
		private string _tableComments;
		private string _state;
		private string _county;
		private RecordStates _recordState;

		/// <summary>
		/// Recently used GUIDs, held only in this instance and oldest first. Each GUID appears at
		/// most once because the *Used methods remove it before appending it again.
		/// </summary>
		private readonly List<Guid> _lastUsedPlantSpeciesGuids = new List<Guid>();
		private readonly List<Guid> _lastUsedTechnologyGuids = new List<Guid>();
		private readonly List<Guid> _lastUsedPathogenGuids = new List<Guid>();

		/// <summary>
		/// Registers one lookup table per DTO type, keyed by that type, with this project as the
		/// owner. Dictionary.Add throws on a duplicate key, so each type can be registered only
		/// once. The generic and Type-based lookup methods throw ISiManException for any type that
		/// is not listed here.
		/// </summary>
		public ProjectDto(Project project) : base(project)
		{
			// Provide lookup table support
			_lookuptables.Add(typeof(AbioticDamageDto), Lookuptable<AbioticDamageDto>.Create(this));
			_lookuptables.Add(typeof(AccessDto), Lookuptable<AccessDto>.Create(this));
			_lookuptables.Add(typeof(AgeClassDto), Lookuptable<AgeClassDto>.Create(this));
			_lookuptables.Add(typeof(AmenityValueDto), Lookuptable<AmenityValueDto>.Create(this));
			_lookuptables.Add(typeof(BarkDto), Lookuptable<BarkDto>.Create(this));
			_lookuptables.Add(typeof(BioticDamageDto), Lookuptable<BioticDamageDto>.Create(this));
			_lookuptables.Add(typeof(BranchesDto), Lookuptable<BranchesDto>.Create(this));
			_lookuptables.Add(typeof(BudQuantityDto), Lookuptable<BudQuantityDto>.Create(this));
			_lookuptables.Add(typeof(CodominantsDto), Lookuptable<CodominantsDto>.Create(this));
			_lookuptables.Add(typeof(CodominantsDescriptionDto), Lookuptable<CodominantsDescriptionDto>.Create(this));
			_lookuptables.Add(typeof(CompactionDto), Lookuptable<CompactionDto>.Create(this));
			_lookuptables.Add(typeof(ContractorDto), Lookuptable<ContractorDto>.Create(this));
			_lookuptables.Add(typeof(CrownLevelDto), Lookuptable<CrownLevelDto>.Create(this));
			_lookuptables.Add(typeof(CrownSectorDto), Lookuptable<CrownSectorDto>.Create(this));
			_lookuptables.Add(typeof(CrownShapeDto), Lookuptable<CrownShapeDto>.Create(this));
			_lookuptables.Add(typeof(DamageDegreeDto), Lookuptable<DamageDegreeDto>.Create(this));
			_lookuptables.Add(typeof(DeadwoodDto), Lookuptable<DeadwoodDto>.Create(this));
			_lookuptables.Add(typeof(DefoliationDto), Lookuptable<DefoliationDto>.Create(this));
			_lookuptables.Add(typeof(EcoValueDto), Lookuptable<EcoValueDto>.Create(this));
			_lookuptables.Add(typeof(ExecutionDto), Lookuptable<ExecutionDto>.Create(this));
			_lookuptables.Add(typeof(GroupTypeDto), Lookuptable<GroupTypeDto>.Create(this));
			_lookuptables.Add(typeof(HabitatDto), Lookuptable<HabitatDto>.Create(this));
			_lookuptables.Add(typeof(HabitatValueDto), Lookuptable<HabitatValueDto>.Create(this));
			_lookuptables.Add(typeof(HealthHazardDto), Lookuptable<HealthHazardDto>.Create(this));
			_lookuptables.Add(typeof(HistoricalValueDto), Lookuptable<HistoricalValueDto>.Create(this));
			_lookuptables.Add(typeof(InspectionCycleDto), Lookuptable<InspectionCycleDto>.Create(this));
			_lookuptables.Add(typeof(LocationDto), Lookuptable<LocationDto>.Create(this));
			_lookuptables.Add(typeof(LongevityDto), Lookuptable<LongevityDto>.Create(this));
			_lookuptables.Add(typeof(NeighborhoodDto), Lookuptable<NeighborhoodDto>.Create(this));
			_lookuptables.Add(typeof(OwnerDto), Lookuptable<OwnerDto>.Create(this));
			_lookuptables.Add(typeof(PathogenDto), Lookuptable<PathogenDto>.Create(this));
			_lookuptables.Add(typeof(PathogenDirectionDto), Lookuptable<PathogenDirectionDto>.Create(this));
			_lookuptables.Add(typeof(PathogenImpactDto), Lookuptable<PathogenImpactDto>.Create(this));
			_lookuptables.Add(typeof(PathogenLocationDto), Lookuptable<PathogenLocationDto>.Create(this));
			_lookuptables.Add(typeof(PathogenTypeDto), Lookuptable<PathogenTypeDto>.Create(this));
			_lookuptables.Add(typeof(PlantSpeciesDto), Lookuptable<PlantSpeciesDto>.Create(this));
			_lookuptables.Add(typeof(PriorityDto), Lookuptable<PriorityDto>.Create(this));
			_lookuptables.Add(typeof(ProtectionStatusDto), Lookuptable<ProtectionStatusDto>.Create(this));
			_lookuptables.Add(typeof(ReducedStabilityDto), Lookuptable<ReducedStabilityDto>.Create(this));
			_lookuptables.Add(typeof(RootSystemDto), Lookuptable<RootSystemDto>.Create(this));
			_lookuptables.Add(typeof(SafetyExpectationDto), Lookuptable<SafetyExpectationDto>.Create(this));
			_lookuptables.Add(typeof(ShootGrowthDto), Lookuptable<ShootGrowthDto>.Create(this));
			_lookuptables.Add(typeof(ShootLengthDto), Lookuptable<ShootLengthDto>.Create(this));
			_lookuptables.Add(typeof(ShootPatternDto), Lookuptable<ShootPatternDto>.Create(this));
			_lookuptables.Add(typeof(ShrubDamageDto), Lookuptable<ShrubDamageDto>.Create(this));
			_lookuptables.Add(typeof(ShrubHeightClassDto), Lookuptable<ShrubHeightClassDto>.Create(this));
			_lookuptables.Add(typeof(ShrubTypeDto), Lookuptable<ShrubTypeDto>.Create(this));
			_lookuptables.Add(typeof(StemFluxDto), Lookuptable<StemFluxDto>.Create(this));
			_lookuptables.Add(typeof(StemGrowthDto), Lookuptable<StemGrowthDto>.Create(this));
			_lookuptables.Add(typeof(StemSpreclesDto), Lookuptable<StemSpreclesDto>.Create(this));
			_lookuptables.Add(typeof(SurfaceSealingDto), Lookuptable<SurfaceSealingDto>.Create(this));
			_lookuptables.Add(typeof(TechnologyDto), Lookuptable<TechnologyDto>.Create(this));
			_lookuptables.Add(typeof(ToolAdviceDto), Lookuptable<ToolAdviceDto>.Create(this));
			_lookuptables.Add(typeof(TotalResultDto), Lookuptable<TotalResultDto>.Create(this));
			_lookuptables.Add(typeof(TrafficFrequencyDto), Lookuptable<TrafficFrequencyDto>.Create(this));
			_lookuptables.Add(typeof(TreeAssociateDto), Lookuptable<TreeAssociateDto>.Create(this));
			_lookuptables.Add(typeof(TreeSiteDto), Lookuptable<TreeSiteDto>.Create(this));
			_lookuptables.Add(typeof(VigorDto), Lookuptable<VigorDto>.Create(this));
			_lookuptables.Add(typeof(VitalityDto), Lookuptable<VitalityDto>.Create(this));
			_lookuptables.Add(typeof(WorkLimitationsDto), Lookuptable<WorkLimitationsDto>.Create(this));
			_lookuptables.Add(typeof(WorkerDto), Lookuptable<WorkerDto>.Create(this));
		}

		public string Name
		{
			get { return _name; }
			set
			{
				// string.Equals compares ordinally, so a change in case alone still counts as a
				// change. An equal value returns early and raises no PropertyChanged; the other
				// setters follow the same pattern.
				if (string.Equals(_name, value))
				{
					return;
				}

				_name = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		public string Code
		{
			get { return _code; }
			set
			{
				if (string.Equals(_code, value))
				{
					return;
				}

				_code = value;
				OnPropertyChanged(nameof(Code));
			}
		}

		public DateTime CreatedDate
		{
			get { return _createdDate; }
			set
			{
				if (Equals(_createdDate, value))
				{
					return;
				}

				_createdDate = value;
				OnPropertyChanged(nameof(CreatedDate));
			}
		}

		public DateTime? LastOpenedDate
		{
			get { return _lastOpenedDate; }
			set
			{
				// Equals on nullable values treats two nulls as equal, so setting null again does
				// not notify.
				if (Equals(LastOpenedDate, value))
				{
					return;
				}

				_lastOpenedDate = value;
				OnPropertyChanged(nameof(LastOpenedDate));
			}
		}

		public string Description
		{
			get { return _description; }
			set
			{
				if (string.Equals(_description, value))
				{
					return;
				}

				_description = value;
				OnPropertyChanged(nameof(Description));
			}
		}

		public int? Elevation
		{
			get { return _elevation; }
			set
			{
				if (Equals(Elevation, value))
				{
					return;
				}

				_elevation = value;
				OnPropertyChanged(nameof(Elevation));
			}
		}

		public string Comments
		{
			get { return _comments; }
			set
			{
				if (string.Equals(_comments, value))
				{
					return;
				}

				_comments = value;
				OnPropertyChanged(nameof(Comments));
			}
		}

		public string TableComments
		{
			get { return _tableComments; }
			set
			{
				if (string.Equals(_tableComments, value))
				{
					return;
				}

				_tableComments = value;
				OnPropertyChanged(nameof(TableComments));
			}
		}

		public string State
		{
			get { return _state; }
			set
			{
				if (string.Equals(_state, value))
				{
					return;
				}

				_state = value;
				OnPropertyChanged(nameof(State));
			}
		}

		public string County
		{
			get { return _county; }
			set
			{
				if (string.Equals(_county, value))
				{
					return;
				}

				_county = value;
				OnPropertyChanged(nameof(County));
			}
		}

		public RecordStates RecordState
		{
			get { return _recordState; }
			set
			{
				if (_recordState == value)
				{
					return;
				}

				_recordState = value;
				OnPropertyChanged(nameof(RecordState));
			}
		}

		private List<ProjectUdfSettingsDto> _udfSettings = null;

		/// <summary>
		/// Built from the entity's UDF settings on first read and cached after that. Later changes
		/// to the entity's settings are not seen until a new DTO is created.
		/// </summary>
		public List<ProjectUdfSettingsDto> UdfSettings
		{
			get
			{
				if (_udfSettings == null)
				{
					LoadUdfSettings();
				}
				return _udfSettings;
			}
		}

		private List<LevelSettingsDto> _levelSettings = null;

		/// <summary>
		/// Lazily built like UdfSettings, but ordered by Depth, so index 0 holds the shallowest
		/// level.
		/// </summary>
		public List<LevelSettingsDto> LevelSettings
		{
			get
			{
				if (_levelSettings == null)
				{
					LoadLevelSettings();
				}
				return _levelSettings;
			}
		}

		private List<string> _treeMandatoryItems = new List<string>();

		public List<string> TreeMandatoryItems
		{
			get { return _treeMandatoryItems; }
			set
			{
				// Equals compares list references, not contents. Assigning a different list with
				// the same items still notifies, and changing the current list in place (as
				// LoadMandatoryFields does) raises no notification.
				if (Equals(TreeMandatoryItems, value))
				{
					return;
				}

				_treeMandatoryItems = value;
				OnPropertyChanged(nameof(TreeMandatoryItems));
			}
		}

		private List<string> _treeGroupMandatoryItems = new List<string>();

		public List<string> TreeGroupMandatoryItems
		{
			get { return _treeGroupMandatoryItems; }
			set
			{
				if (Equals(TreeGroupMandatoryItems, value))
				{
					return;
				}

				_treeGroupMandatoryItems = value;
				OnPropertyChanged(nameof(TreeGroupMandatoryItems));
			}
		}

		private List<string> _shrubMandatoryItems = new List<string>();

		public List<string> ShrubMandatoryItems
		{
			get { return _shrubMandatoryItems; }
			set
			{
				if (Equals(ShrubMandatoryItems, value))
				{
					return;
				}

				_shrubMandatoryItems = value;
				OnPropertyChanged(nameof(ShrubMandatoryItems));
			}
		}

		private List<string> _shrubGroupMandatoryItems = new List<string>();

		public List<string> ShrubGroupMandatoryItems
		{
			get { return _shrubGroupMandatoryItems; }
			set
			{
				if (Equals(ShrubGroupMandatoryItems, value))
				{
					return;
				}

				_shrubGroupMandatoryItems = value;
				OnPropertyChanged(nameof(ShrubGroupMandatoryItems));
			}
		}

		private MapSettings _mapSettings;
		/// <summary>
		/// Never null after the first read: GetMapSettings returns a new default MapSettings when
		/// nothing is stored or the stored XML cannot be read.
		/// </summary>
		public MapSettings MapSettings
		{
			get
			{
				if (_mapSettings == null)
				{
					_mapSettings = GetMapSettings();
				}
				return _mapSettings;
			}
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// The base mapping runs first, so the entity's ProjectSettings are in place before the
		/// mandatory-field strings are parsed into lists.
		/// </summary>
		public override void MapFromModelObject()
		{
			base.MapFromModelObject();
			LoadMandatoryFields();
		}

		/// <summary>
		/// The base mapping runs first, then the four lists are joined back into the entity's
		/// comma-separated fields.
		/// </summary>
		public override void MapToModelObject()
		{
			base.MapToModelObject();
			UpdateMandatoryFields();
		}

		/// <summary>
		/// Runs an Entity Framework COUNT query in the database for inventory items whose
		/// ProjectGuid matches this project. No items are loaded into memory.
		/// </summary>
		public async Task<int> GetItemsCount(IRepository repository)
		{
			return await repository.GetQueryable<InventoryItem>().Where(x => x.ProjectGuid == Guid).CountAsync();
		}

		public int GetMaxLevelDepth()
		{
			// Enumerable.Max throws InvalidOperationException when the project has no level
			// settings.
			return ModelObject.ProjectSettings.LevelSettings.Max(y => y.Depth);
		}

		public LevelSettings GetLevelSettings(int depth)
		{
			// Returns null when no level has this depth. If depths repeat, the first match in the
			// entity collection's order is returned.
			return ModelObject.ProjectSettings.LevelSettings.Where(x => x.Depth == depth).FirstOrDefault();
		}

		public T GetLookuptableValue<T>(Guid? guid) where T : BaseModelDto
		{
			// A missing GUID returns null without touching the table. An unknown GUID also ends in
			// null through FirstOrDefault, but only after searching the table's Data.
			if (!guid.HasValue)
			{
				return null;
			}

			return GetLookuptable<T>().Data.Where(x => x.Guid == guid).FirstOrDefault();
		}

		public object GetLookuptableValue(Type type, Guid? guid)
		{
			if (!guid.HasValue)
			{
				return null;
			}
			// Unlike the generic overload, this one uses the table's own Find rather than a search
			// over Data.
			if (_lookuptables.ContainsKey(type))
			{
				return _lookuptables[type].Find(guid.Value);
			}
			throw new ISiManException(LocalizationHelper.GetLocalized("Messages.LookuptableNotFound"));
		}

		public ObservableCollection<T> GetLookuptableData<T>() where T : BaseModelDto
		{
			return GetLookuptable<T>().Data;
		}

		public IList<ILookuptable> GetAllLookuptables()
		{
			return _lookuptables.Values.ToList();
		}

		/// <summary>
		/// Throws ISiManException for a type that was not registered in the constructor, so callers
		/// never receive null.
		/// </summary>
		public Lookuptable<T> GetLookuptable<T>() where T : BaseModelDto
		{
			if (_lookuptables.ContainsKey(typeof(T)))
			{
				if (_lookuptables[typeof(T)] is Lookuptable<T> table)
				{
					return table;
				}
			}
			throw new ISiManException(LocalizationHelper.GetLocalized("Messages.LookuptableNotFound"));
		}

		/// <summary>
		/// Matches on the table's Id instead of the DTO type, and returns null when no table has
		/// that Id.
		/// </summary>
		public ILookuptable GetLookuptable(string id)
		{
			return _lookuptables.Values.Where(x => x.Id == id).FirstOrDefault();
		}

		private readonly Dictionary<Type, ILookuptable> _lookuptables = new Dictionary<Type, ILookuptable>();

		/// <summary>
		/// Copies a lookup value across projects. The value is resolved in sourceProject, then this
		/// project's table of the same type finds or creates a matching entry through repo and
		/// returns its GUID. A null or unknown sourceGuid gives null.
		/// </summary>
		public Guid? FindSimilarLookuptableValue<T>(Guid? sourceGuid, ProjectDto sourceProject, IRepository repo) where T : BaseModelDto
		{
			var sourceTableValue = sourceProject.GetLookuptableValue<T>(sourceGuid);
			if (sourceTableValue != null)
			{
				return GetLookuptable<T>().FindOrCreate(sourceTableValue, repo);
			}

			return null;
		}

		public List<string> GetActiveMandatoryItemNames()
		{
			var list = new List<string>();
			// Union removes duplicates, so a field that is mandatory for both trees and shrubs
			// yields one name.
			var guids = TreeMandatoryItems.Union(TreeGroupMandatoryItems).Union(ShrubMandatoryItems).Union(ShrubGroupMandatoryItems).ToList();
			foreach (var guid in guids)
			{
				// Entries with the "UDF" prefix carry a UDF GUID. Guid.Parse throws
				// FormatException if the rest is not a GUID. A UDF that no longer exists in
				// UdfSettings is skipped silently.
				if (guid.StartsWith("UDF"))
				{
					var udfGuid = Guid.Parse(guid.Tail("UDF"));
					var udf = UdfSettings.Where(x => x.Guid == udfGuid).FirstOrDefault();
					if (udf != null)
					{
						list.Add(udf.Name);
					}
				}
				else
				{
					var key = guid;
					var unit = string.Empty;
					// Diameter entries carry a unit suffix that is split off and passed to the
					// localizer. For example, "CrownDiamM" becomes key "CrownDiam" with unit "M".
					// Replace removes every occurrence of the prefix, not only the leading one.
					if (key.StartsWith("StemDiam"))
					{
						unit = key.Replace("StemDiam", "");
						key = "StemDiamOrCirc";
					}
					else if (key.StartsWith("CrownDiam"))
					{
						unit = key.Replace("CrownDiam", "");
						key = "CrownDiam";
					}
					list.Add(LocalizationHelper.GetLocalized(key, unit));
				}
			}

			// The localized names are sorted in natural order, so the result does not depend on
			// the order in which fields were stored.
			list.Sort(_comparer);

			return list;
		}

		/// <summary>
		/// The filter is applied first. The comparer's first key, "1" for favourites and "2" for
		/// the rest, puts favourites ahead of the others, and DisplayText orders entries within
		/// each group.
		/// </summary>
		public List<PlantSpeciesDto> GetFavoritePlantSpecies(Func<PlantSpeciesDto, bool> filter = null)
		{
			var species = GetLookuptableData<PlantSpeciesDto>().Where(x => filter == null || filter(x)).ToList();
			var comparer = new NaturalComparer<PlantSpeciesDto>(
				x => x.IsFavorite ? "1" : "2",
				x => x.DisplayText);
			species.Sort(comparer);

			// Each recently used entry is moved to the front in turn, oldest first, so the most
			// recent ends up first. For example, using A, then B, then A again leaves [B, A]; B
			// moves to the front, then A, giving A, B, followed by the sorted rest. GUIDs filtered
			// out or missing from the table are skipped.
			foreach (var speciesGuid in _lastUsedPlantSpeciesGuids)
			{
				var s = species.Where(x => x.Guid == speciesGuid).FirstOrDefault();
				if (s != null)
				{
					species.Remove(s);
					species.Insert(0, s);
				}
			}

			return species;
		}

		/// <summary>
		/// Null is ignored. Removing an existing GUID before appending it moves it to the most
		/// recent end instead of adding a duplicate.
		/// </summary>
		public void PlantSpeciesUsed(PlantSpeciesDto species)
		{
			if (species != null)
			{
				if (_lastUsedPlantSpeciesGuids.Contains(species.Guid))
				{
					_lastUsedPlantSpeciesGuids.Remove(species.Guid);
				}
				_lastUsedPlantSpeciesGuids.Add(species.Guid);
			}
		}

		/// <summary>
		/// Same ordering as GetFavoritePlantSpecies: favourites first, natural order by DisplayText
		/// within each group, then recently used treatments moved to the front, the most recent
		/// first.
		/// </summary>
		public List<TechnologyDto> GetFavoriteTechnologies(Func<TechnologyDto, bool> filter = null)
		{
			var technology = GetLookuptableData<TechnologyDto>().Where(x => filter == null || filter(x)).ToList();
			var comparer = new NaturalComparer<TechnologyDto>(
				x => x.IsFavorite ? "1" : "2",
				x => x.DisplayText);
			technology.Sort(comparer);

			foreach (var technologyGuid in _lastUsedTechnologyGuids)
			{
				var s = technology.Where(x => x.Guid == technologyGuid).FirstOrDefault();
				if (s != null)
				{
					technology.Remove(s);
					technology.Insert(0, s);
				}
			}

			return technology;
		}

		/// <summary>
		/// Records a treatment as most recently used, with the same move-to-end rule as
		/// PlantSpeciesUsed.
		/// </summary>
		public void TechnologyUsed(TechnologyDto technology)
		{
			if (technology != null)
			{
				if (_lastUsedTechnologyGuids.Contains(technology.Guid))
				{
					_lastUsedTechnologyGuids.Remove(technology.Guid);
				}
				_lastUsedTechnologyGuids.Add(technology.Guid);
			}

		}

		/// <summary>
		/// Has no favourite key and no filter: all pathogens are sorted by DisplayText, and
		/// recently used ones are then moved to the front, the most recent first.
		/// </summary>
		public List<PathogenDto> GetFavoritePathogens()
		{
			var pathogens = GetLookuptableData<PathogenDto>().ToList();
			var comparer = new NaturalComparer<PathogenDto>(
				x => x.DisplayText);
			pathogens.Sort(comparer);

			foreach (var pathogenGuid in _lastUsedPathogenGuids)
			{
				var s = pathogens.Where(x => x.Guid == pathogenGuid).FirstOrDefault();
				if (s != null)
				{
					pathogens.Remove(s);
					pathogens.Insert(0, s);
				}
			}

			return pathogens;
		}

		/// <summary>
		/// Records a pathogen as most recently used, with the same move-to-end rule as
		/// PlantSpeciesUsed.
		/// </summary>
		public void PathogenUsed(PathogenDto pathogen)
		{
			if (pathogen != null)
			{
				if (_lastUsedPathogenGuids.Contains(pathogen.Guid))
				{
					_lastUsedPathogenGuids.Remove(pathogen.Guid);
				}
				_lastUsedPathogenGuids.Add(pathogen.Guid);
			}
		}

		/// <summary>
		/// Writes this DTO's map settings into the given entity, which need not be this DTO's
		/// ModelObject. The entity's ProjectSettings.ProjectMapSettings must already exist. A null
		/// project is ignored.
		/// </summary>
		public void UpdateMapSettings(Project project)
		{
			if (project == null)
			{
				return;
			}

			// Reading MapSettings here loads it if it was not read yet, so stored settings are
			// written back unchanged when nothing was edited.
			if (MapSettings == null)
			{
				project.ProjectSettings.ProjectMapSettings.MapSettings = null;
				return;
			}

			project.ProjectSettings.ProjectMapSettings.MapSettings = Serialization.ExtendedXMLSerialize(MapSettings);
		}

		public List<LevelDto> GetLevels(Guid levelSettingGuid)
		{
			// Each level is wrapped in a new LevelDto on every call. An unknown levelSettingGuid
			// gives an empty list.
			return ModelObject.ProjectSettings.LevelSettings
				.Where(x => x.Guid == levelSettingGuid)
				.SelectMany(x => x.Levels)
				.Select(x => LevelDto.Create(x)).ToList();
		}

		/// <summary>
		/// The DTO is mapped from the entity before it is returned, so callers always get populated
		/// properties and mandatory-field lists.
		/// </summary>
		public static ProjectDto Create(Project project)
		{
			var dto = new ProjectDto(project);
			dto.MapFromModelObject();

			return dto;
		}

		/// <summary>
		/// Loads UDF and level settings right away instead of on first access. The lookup table
		/// caches are loaded on a thread-pool task that is not awaited, so this method returns
		/// before the caches are filled.
		/// </summary>
		public static ProjectDto CreateFull(Project project)
		{
			var dto = Create(project);
			dto.LoadUdfSettings();
			dto.LoadLevelSettings();
			Task.Run(() => dto.LoadLookuptables());

			return dto;
		}

		private void LoadLookuptables()
		{
			// The dictionary is not changed after construction, so enumerating its keys on the
			// background task does not compete with further Add calls.
			foreach (var type in _lookuptables.Keys)
			{
				_lookuptables[type].LoadDataCache();
			}
		}

		private void LoadLevelSettings()
		{
			_levelSettings = ModelObject.ProjectSettings.LevelSettings.OrderBy(x => x.Depth).Select(x => new LevelSettingsDto(x)).ToList();
		}

		private void LoadUdfSettings()
		{
			_udfSettings = ModelObject.ProjectSettings.UdfSettings.Select(x => new ProjectUdfSettingsDto(x)).ToList();
		}

		private void LoadMandatoryFields()
		{
			// A DTO without an entity or settings keeps its current lists unchanged.
			if (ModelObject?.ProjectSettings == null)
			{
				return;
			}

			TreeMandatoryItems.Clear();
			if (!string.IsNullOrEmpty(ModelObject.ProjectSettings.TreeMandatoryFields))
			{
				// RemoveEmptyEntries drops empty segments, so "A,,B," loads as A and B. Entries
				// are kept exactly as stored, without trimming.
				foreach (var v in ModelObject.ProjectSettings.TreeMandatoryFields.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					TreeMandatoryItems.Add(v);
				};
			}

			TreeGroupMandatoryItems.Clear();
			if (!string.IsNullOrEmpty(ModelObject.ProjectSettings.TreeGroupMandatoryFields))
			{
				foreach (var v in ModelObject.ProjectSettings.TreeGroupMandatoryFields.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					TreeGroupMandatoryItems.Add(v);
				};
			}

			ShrubMandatoryItems.Clear();
			if (!string.IsNullOrEmpty(ModelObject.ProjectSettings.ShrubMandatoryFields))
			{
				foreach (var v in ModelObject.ProjectSettings.ShrubMandatoryFields.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					ShrubMandatoryItems.Add(v);
				};
			}

			ShrubGroupMandatoryItems.Clear();
			if (!string.IsNullOrEmpty(ModelObject.ProjectSettings.ShrubGroupMandatoryFields))
			{
				foreach (var v in ModelObject.ProjectSettings.ShrubGroupMandatoryFields.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					ShrubGroupMandatoryItems.Add(v);
				};
			}
		}
		private void UpdateMandatoryFields()
		{
			// An empty list is stored as null, not as an empty string. LoadMandatoryFields treats
			// both the same, so a save followed by a load gives back the same items.
			ModelObject.ProjectSettings.TreeMandatoryFields = TreeMandatoryItems.Count > 0 ? string.Join(",", TreeMandatoryItems) : null;
			ModelObject.ProjectSettings.TreeGroupMandatoryFields = TreeGroupMandatoryItems.Count > 0 ? string.Join(",", TreeGroupMandatoryItems) : null;
			ModelObject.ProjectSettings.ShrubMandatoryFields = ShrubMandatoryItems.Count > 0 ? string.Join(",", ShrubMandatoryItems) : null;
			ModelObject.ProjectSettings.ShrubGroupMandatoryFields = ShrubGroupMandatoryItems.Count > 0 ? string.Join(",", ShrubGroupMandatoryItems) : null;
		}

		private MapSettings GetMapSettings()
		{
			// A missing ProjectMapSettings row, or empty XML, gives default settings without
			// logging.
			if (ModelObject.ProjectSettings.ProjectMapSettings == null || string.IsNullOrEmpty(ModelObject.ProjectSettings.ProjectMapSettings.MapSettings))
			{
				return new MapSettings();
			}

			try
			{
				return Serialization.ExtendedXMLDeserialize<MapSettings>(ModelObject.ProjectSettings.ProjectMapSettings.MapSettings);
			}
			catch (Exception ex)
			{
				_log.Error(ModelObject.ProjectSettings.ProjectMapSettings, ex);
				return new MapSettings();
			}
		}
	}
}
