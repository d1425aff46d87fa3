/*
 * Holds one tree, shrub or group row of the inventory table as bindable properties. FromDataSet
 * builds these rows from a query DataSet and FromDataRow fills each one, and Save writes a single
 * edited cell back to the database. Each D_InventoryItem row either becomes one row per linked
 * work, pathogen and group species entry (joined mode) or carries them as lists. Save routes the
 * edited column by its table: inventory columns are copied by reflection onto the entity, UDF
 * columns go into UdfData, and child columns go to the linked child row. After saving, ratings may
 * be recomputed, inspector and date may be stamped, the entity is mapped back onto this row, and
 * the value is copied to duplicate rows.
 */
using iSiMAN5.App.Comparers;
using static iSiMAN5.App.Controls.TableColumn;
using iSiMAN5.App.Model.Aspects;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CalroNia.Wpf.Extensions;
using System.Collections.ObjectModel;
using Controls = iSiMAN5.App.Controls;
using Model = iSiMAN5.Data.Models;

namespace iSiMAN5.App.Model.Dto.TableView
{
  /// <summary>
  /// The root row type of the table view: work, pathogen and group species rows are attached to it,
  /// and each of them points back to it through its own InventoryItem link.
  /// </summary>
  public class InventoryItemTableDto : NotifyPropertyChangedBase, ITableViewDto
  {
    #region Fields

    private Guid _guid;
    private RecordStates _recordState;
    private int? _number;
    private string _tag;
    private InventoryItemTypes _type;
    private decimal? _height;
    private int? _totalResult;
    private DateTime? _inspectionDate;
    private DateTime? _firstInspectionDate;
    private string _fellingDate;
    private string _comments;
    private string _inspector;
    private string _firstInspector;
    private int? _vigor;
    private int? _plantingYear;
    private int? _age;
    private int? _ecoValue;
    private decimal? _moneyValue;
    private decimal? _gpsLatitude;
    private decimal? _gpsLongitude;
    private decimal? _gpsHeight;
    private string _groupGeometry;
    private decimal? _stemHeight;
    private decimal? _crownDiam;
    private decimal? _crownDiam1;
    private decimal? _crownDiam2;
    private decimal? _crownDiam3;
    private decimal? _crownDiam4;
    private decimal? _stemDiam1;
    private decimal? _stemDiam2;
    private decimal? _stemDiam3;
    private int? _vitality;
    private int? _deadwood;
    private int? _codominants;
    private int? _damageDegree;
    private bool _cabling;
    private bool _publicSafety;
    private int? _stemCount;
    private decimal? _barkThickness;
    private decimal? _crownBase;
    private int? _crownWounds;
    private int? _crownBarkDamage;
    private int? _crownDecay;
    private int? _crownCracks;
    private int? _crownGrowthDeficits;
    private int? _crownbaseWounds;
    private int? _crownbaseBarkDamage;
    private int? _crownbaseDecay;
    private int? _crownbaseCracks;
    private int? _crownbaseGrowthDeficits;
    private int? _stemWounds;
    private int? _stemBarkDamage;
    private int? _stemDecay;
    private int? _stemCracks;
    private int? _stemGrowthDeficits;
    private int? _rootWounds;
    private int? _rootBarkDamage;
    private int? _rootDecay;
    private int? _rootCracks;
    private int? _rootGrowthDeficits;
    private int? _reducedStability;
    private bool _damageFoliage;
    private bool _damageTwigs;
    private bool _damageBranches;
    private bool _damageScaffolds;
    private bool _secondaryCrownGrowth;
    private decimal? _groupCanopyCoverage;
    private decimal? _groupLength;
    private decimal? _groupWidth;
    private ProjectDto _project;
    private Dictionary<string, LevelDto> _levels;
    private Dictionary<string, string> _udf;
    private Guid _levelGuid;
    private Guid? _amenityValueGuid;
    private Guid? _habitatGuid;
    private Guid? _habitatValueGuid;
    private Guid? _inspectionCycleGuid;
    private Guid? _plantSpeciesGuid;
    private Guid? _ageClassGuid;
    private Guid? _longevityGuid;
    private Guid? _codominantsDescriptionGuid;
    private Guid? _compactionGuid;
    private Guid? _surfaceSealingGuid;
    private Guid? _treeSiteGuid;
    private Guid? _safetyExpectationGuid;
    private Guid? _locationGuid;
    private Guid? _trafficFrequencyGuid;
    private Guid? _historicalValueGuid;
    private Guid? _protectionStatusGuid;
    private Guid? _ownerGuid;
    private Guid? _neighborhoodGuid;
    private Guid? _healthHazardGuid;
    private Guid? _shootLengthGuid;
    private Guid? _shootGrowthGuid;
    private Guid? _stemGrowthGuid;
    private Guid? _shootPatternGuid;
    private Guid? _budQuantityGuid;
    private Guid? _crownSectorGuid;
    private Guid? _crownLevelGuid;
    private Guid? _stemFluxGuid;
    private Guid? _stemSpreclesGuid;
    private Guid? _defoliationGuid;
    private Guid? _barkGuid;
    private Guid? _branchesGuid;
    private Guid? _crownShapeGuid;
    private Guid? _rootSystemGuid;
    private Guid? _bioticDamageGuid;
    private Guid? _abioticDamageGuid;
    private Guid? _treeAssociateGuid;
    private Guid? _groupTypeGuid;
    private Guid? _shrubHeightClassGuid;
    private Guid? _shrubDamageGuid;
    private Guid? _shrubTypeGuid;
    private WorkTableDto _work;
    private PathogenTableDto _pathogen;
    private GroupPlantSpeciesTableDto _groupPlantSpecies;
    private ObservableCollection<WorkTableDto> _workList;
    private ObservableCollection<PathogenTableDto> _pathogenList;
    private ObservableCollection<GroupPlantSpeciesTableDto> _groupPlantSpeciesList;

    #endregion

    #region Properties

    public Controls.TableColumn.Tables DatabaseTable => Controls.TableColumn.Tables.InventoryItem;
    /// <summary>
    /// Returns the row itself, matching the InventoryItem back-link that FromDataSet gives each
    /// child row, so every row DTO exposes its owning inventory item.
    /// </summary>
    public InventoryItemTableDto InventoryItem => this;
    /// <summary>
    /// Exactly one of IsSingle and IsGroup is true for the four known types; any other Type value
    /// makes both false.
    /// </summary>
    public bool IsSingle => Type == InventoryItemTypes.Tree || Type == InventoryItemTypes.Shrub;
    public bool IsGroup => Type == InventoryItemTypes.TreeGroup || Type == InventoryItemTypes.ShrubGroup;

    /// <summary>
    /// Object has valid geographic data structure.
    /// </summary>
    public bool HasLocation => IsSingle ? GpsLatitude != null && GpsLongitude != null : !string.IsNullOrEmpty(GroupGeometry);
    /// <summary>
    /// False whenever the row holds no linked work, which is always the case outside joined mode.
    /// </summary>
    public bool RowAlert => Work != null && Work.RowAlert;
    /// <summary>
    /// A lifted comparison, so a null TotalResult gives false; 3 gives false, while 4 or 5 raises
    /// the alert.
    /// </summary>
    public bool TotalResultAlert => TotalResult >= 4;

    /// <summary>
    /// Key used by both save paths to load the database entity, and by joined rows, which share it
    /// with their clones.
    /// </summary>
    [Column(Position = 0)]
    public Guid Guid
    {
      get => _guid; private set => Set(ref _guid, value);
    }

    public RecordStates RecordState
    {
      get => _recordState;
      set => Set(ref _recordState, value);
    }

    [Column(Position = 2)]
    public int? Number
    {
      get => _number;
      set => Set(ref _number, value);
    }

    [Column(Position = 3)]
    public string Tag
    {
      get => _tag;
      set => Set(ref _tag, value);
    }

    [Column(Position = 5)]
    public InventoryItemTypes Type
    {
      get => _type;
      // IsSingle, IsGroup and HasLocation are all derived from Type, so they are named here
      // alongside it.
      private set => Set(ref _type, value, new[] { "IsSingle", "HasLocation", "IsGroup" } );
    }

    [Column(Position = 15)]
    public decimal? Height
    {
      get => _height;
      set => Set(ref _height, value);
    }

    [Column(Position = 25)]
    public int? TotalResult
    {
      get => _totalResult;
      set => Set(ref _totalResult, value, new[] { "TotalResultAlert" });
    }

    [Column(Position = 7)]
    public DateTime? InspectionDate
    {
      get => _inspectionDate;
      set => Set(ref _inspectionDate, value);
    }

    [Column(Position = 9)]
    public DateTime? FirstInspectionDate
    {
      get => _firstInspectionDate;
      set => Set(ref _firstInspectionDate, value);
    }

    public string FellingDate
    {
      get => _fellingDate;
      set => Set(ref _fellingDate, value);
    }
    public string Comments
    {
      get => _comments;
      set => Set(ref _comments, value);
    }

    [Column(Position = 8)]
    public string Inspector
    {
      get => _inspector;
      set => Set(ref _inspector, value);
    }

    [Column(Position = 10)]
    public string FirstInspector
    {
      get => _firstInspector;
      set => Set(ref _firstInspector, value);
    }

    [Column(Position = 26)]
    public int? Vigor
    {
      get => _vigor;
      set => Set(ref _vigor, value);
    }

    [Column(Position = 24)]
    public int? PlantingYear
    {
      get => _plantingYear;
      set => Set(ref _plantingYear, value);
    }

    [Column(Position = 23)]
    public int? Age
    {
      get => _age;
      set => Set(ref _age, value);
    }

    [Column(Position = 30)]
    public int? EcoValue
    {
      get => _ecoValue;
      set => Set(ref _ecoValue, value);
    }

    [Column(Position = 31)]
    public decimal? MoneyValue
    {
      get => _moneyValue;
      set => Set(ref _moneyValue, value);
    }

    [Column(Position = 18)]
    public decimal? GpsLatitude
    {
      get => _gpsLatitude;
      // Both coordinates and GroupGeometry name HasLocation, because that flag is computed from
      // them.
      set => Set(ref _gpsLatitude, value, new[] { "HasLocation" });
    }

    [Column(Position = 19)]
    public decimal? GpsLongitude
    {
      get => _gpsLongitude;
      set => Set(ref _gpsLongitude, value, new[] { "HasLocation" });
    }

    [Column(Position = 17)]
    public decimal? GpsHeight
    {
      get => _gpsHeight;
      set => Set(ref _gpsHeight, value);
    }

    [Column(Position = 16)]
    public string GroupGeometry
    {
      get => _groupGeometry;
      set => Set(ref _groupGeometry, value, new[] { "HasLocation" });
    }

    [Column(Position = 19)]
    public decimal? StemHeight
    {
      get => _stemHeight;
      set => Set(ref _stemHeight, value);
    }

    [Column(Position = 55)]
    public decimal? CrownDiam
    {
      get => _crownDiam;
      set => Set(ref _crownDiam, value);
    }

    [Column(Position = 56)]
    public decimal? CrownDiam1
    {
      get => _crownDiam1;
      set => Set(ref _crownDiam1, value);
    }

    [Column(Position = 57)]
    public decimal? CrownDiam2
    {
      get => _crownDiam2;
      set => Set(ref _crownDiam2, value);
    }

    [Column(Position = 58)]
    public decimal? CrownDiam3
    {
      get => _crownDiam3;
      set => Set(ref _crownDiam3, value);
    }

    [Column(Position = 59)]
    public decimal? CrownDiam4
    {
      get => _crownDiam4;
      set => Set(ref _crownDiam4, value);
    }

    [Column(Position = 60)]
    public decimal? StemDiam1
    {
      get => _stemDiam1;
      // Each stem diameter names its matching circumference, which is computed from it rather than
      // stored.
      set => Set(ref _stemDiam1, value, new[] { "StemCirc1" });
    }

    [Column(Position = 61)]
    public decimal? StemDiam2
    {
      get => _stemDiam2;
      set => Set(ref _stemDiam2, value, new[] { "StemCirc2" });
    }

    [Column(Position = 62)]
    public decimal? StemDiam3
    {
      get => _stemDiam3;
      set => Set(ref _stemDiam3, value, new[] { "StemCirc3" });
    }

    /// <summary>
    /// No field backs the circumferences: reading converts StemDiam1, and writing converts the
    /// value back into a diameter, so the diameter is the single stored value.
    /// </summary>
    [Column(Position = 63)]
    public int? StemCirc1
    {
      get => StemDiam1.DiameterToCircumference();
      set
      {
        // Compares against the value recomputed from the current diameter, so writing an equal
        // circumference leaves the diameter untouched and raises no change.
        if (Nullable.Equals(StemCirc1, value))
          return;

        StemDiam1 = value.CircumferenceToDiameter();
        OnPropertyChanged(nameof(StemCirc1));
      }
    }

    [Column(Position = 64)]
    public int? StemCirc2
    {
      get => StemDiam2.DiameterToCircumference();
      set
      {
        if (Nullable.Equals(StemCirc2, value))
          return;

        StemDiam2 = value.CircumferenceToDiameter();
        OnPropertyChanged(nameof(StemCirc2));
      }
    }

    [Column(Position = 65)]
    public int? StemCirc3
    {
      get => StemDiam3.DiameterToCircumference();
      set
      {
        if (Nullable.Equals(StemCirc3, value))
          return;

        StemDiam3 = value.CircumferenceToDiameter();
        OnPropertyChanged(nameof(StemCirc3));
      }
    }

    [Column(Position = 27)]
    public int? Vitality
    {
      get => _vitality;
      set => Set(ref _vitality, value);
    }

    [Column(Position = 28)]
    public int? Deadwood
    {
      get => _deadwood;
      set => Set(ref _deadwood, value);
    }

    [Column(Position = 29)]
    public int? Codominants
    {
      get => _codominants;
      set => Set(ref _codominants, value);
    }

    /// <summary>
    /// When a column asks for it, this is overwritten on the entity with the maximum of the twenty
    /// crown, crown base, stem and root ratings, through UpdateDamageDegree.
    /// </summary>
    [Column(Position = 38)]
    public int? DamageDegree
    {
      get => _damageDegree;
      set => Set(ref _damageDegree, value);
    }

    [Column(Position = 21)]
    public bool Cabling
    {
      get => _cabling;
      set => Set(ref _cabling, value);
    }

    [Column(Position = 22)]
    public bool PublicSafety
    {
      get => _publicSafety;
      set => Set(ref _publicSafety, value);
    }

    [Column(Position = 66)]
    public int? StemCount
    {
      get => _stemCount;
      set => Set(ref _stemCount, value);
    }

    public decimal? BarkThickness
    {
      get => _barkThickness;
      set => Set(ref _barkThickness, value);
    }

    public decimal? CrownBase
    {
      get => _crownBase;
      set => Set(ref _crownBase, value);
    }

    /// <summary>
    /// The wounds, bark damage, decay, cracks and growth deficit ratings for crown, crown base,
    /// stem and root are the twenty inputs that UpdateDamageDegree reduces to one value.
    /// </summary>
    public int? CrownWounds
    {
      get => _crownWounds;
      set => Set(ref _crownWounds, value);
    }

    public int? CrownBarkDamage
    {
      get => _crownBarkDamage;
      set => Set(ref _crownBarkDamage, value);
    }

    public int? CrownDecay
    {
      get => _crownDecay;
      set => Set(ref _crownDecay, value);
    }

    public int? CrownCracks
    {
      get => _crownCracks;
      set => Set(ref _crownCracks, value);
    }

    public int? CrownGrowthDeficits
    {
      get => _crownGrowthDeficits;
      set => Set(ref _crownGrowthDeficits, value);
    }

    public int? CrownbaseWounds
    {
      get => _crownbaseWounds;
      set => Set(ref _crownbaseWounds, value);
    }

    public int? CrownbaseBarkDamage
    {
      get => _crownbaseBarkDamage;
      set => Set(ref _crownbaseBarkDamage, value);
    }

    public int? CrownbaseDecay
    {
      get => _crownbaseDecay;
      set => Set(ref _crownbaseDecay, value);
    }

    public int? CrownbaseCracks
    {
      get => _crownbaseCracks;
      set => Set(ref _crownbaseCracks, value);
    }

    public int? CrownbaseGrowthDeficits
    {
      get => _crownbaseGrowthDeficits;
      set => Set(ref _crownbaseGrowthDeficits, value);
    }

    public int? StemWounds
    {
      get => _stemWounds;
      set => Set(ref _stemWounds, value);
    }

    public int? StemBarkDamage
    {
      get => _stemBarkDamage;
      set => Set(ref _stemBarkDamage, value);
    }

    public int? StemDecay
    {
      get => _stemDecay;
      set => Set(ref _stemDecay, value);
    }

    public int? StemCracks
    {
      get => _stemCracks;
      set => Set(ref _stemCracks, value);
    }

    public int? StemGrowthDeficits
    {
      get => _stemGrowthDeficits;
      set => Set(ref _stemGrowthDeficits, value);
    }

    public int? RootWounds
    {
      get => _rootWounds;
      set => Set(ref _rootWounds, value);
    }

    public int? RootBarkDamage
    {
      get => _rootBarkDamage;
      set => Set(ref _rootBarkDamage, value);
    }

    public int? RootDecay
    {
      get => _rootDecay;
      set => Set(ref _rootDecay, value);
    }

    public int? RootCracks
    {
      get => _rootCracks;
      set => Set(ref _rootCracks, value);
    }

    public int? RootGrowthDeficits
    {
      get => _rootGrowthDeficits;
      set => Set(ref _rootGrowthDeficits, value);
    }

    public int? ReducedStability
    {
      get => _reducedStability;
      set => Set(ref _reducedStability, value);
    }

    public bool DamageFoliage
    {
      get => _damageFoliage;
      set => Set(ref _damageFoliage, value);
    }

    public bool DamageTwigs
    {
      get => _damageTwigs;
      set => Set(ref _damageTwigs, value);
    }

    public bool DamageBranches
    {
      get => _damageBranches;
      set => Set(ref _damageBranches, value);
    }

    public bool DamageScaffolds
    {
      get => _damageScaffolds;
      set => Set(ref _damageScaffolds, value);
    }

    public bool SecondaryCrownGrowth
    {
      get => _secondaryCrownGrowth;
      set => Set(ref _secondaryCrownGrowth, value);
    }

    public decimal? GroupCanopyCoverage
    {
      get => _groupCanopyCoverage;
      set => Set(ref _groupCanopyCoverage, value);
    }

    public decimal? GroupLength
    {
      get => _groupLength;
      set => Set(ref _groupLength, value);
    }

    public decimal? GroupWidth
    {
      get => _groupWidth;
      set => Set(ref _groupWidth, value);
    }

    [DevelopmentIssue("Is it needed?")]
    public ProjectDto Project
    {
      get => _project;
      private set => Set(ref _project, value);
    }

    [DevelopmentIssue("NotMapped", "This is unnecessary and should be temporally saved into the row object.")]
    public Dictionary<string, LevelDto> Levels
    {
      // Created on first access, so callers can index it without a null check; FromDataRow adds
      // one key per level setting of the project.
      get
      {
        if (_levels == null)
          _levels = new Dictionary<string, LevelDto>();

        return _levels;
      }
    }

    /// <summary>
    /// Key = udf settings guid taken from the DatabaseAlias of the udf column.
    /// </summary>
    [DevelopmentIssue("NotMapped", "This is unnecessary and should be temporally saved into the row object.")]
    public Dictionary<string, string> Udf
    {
      // Created on first access; FromDataRow and SaveUdf key it by the tail after the last "_" of
      // the UDF column alias or name, and SaveUdf only saves a column whose key is present here.
      get
      {
        if (_udf == null)
          _udf = new Dictionary<string, string>();

        return _udf;
      }
    }

    public Guid LevelGuid
    {
      get => _levelGuid;
      private set => Set(ref _levelGuid, value);
    }

    [Column(Join = "Tree.AmenityValue")]
    public Guid? AmenityValueGuid
    {
      get => _amenityValueGuid;
      set => Set(ref _amenityValueGuid, value);
    }

    [Column(Join = "Tree.Habitat")]
    public Guid? HabitatGuid
    {
      get => _habitatGuid;
      set => Set(ref _habitatGuid, value);
    }

    [Column(Join = "Tree.HabitatValue")]
    public Guid? HabitatValueGuid
    {
      get => _habitatValueGuid;
      set => Set(ref _habitatValueGuid, value);
    }

    [Column(Join = "Tree.InspectionCycle")]
    public Guid? InspectionCycleGuid
    {
      get => _inspectionCycleGuid;
      set => Set(ref _inspectionCycleGuid, value);
    }

    [Column(Join = "Tree.PlantSpecies", Position = 1)]
    public Guid? PlantSpeciesGuid
    {
      get => _plantSpeciesGuid;
      set => Set(ref _plantSpeciesGuid, value);
    }

    public Guid? AgeClassGuid
    {
      get => _ageClassGuid;
      set => Set(ref _ageClassGuid, value);
    }

    [Column(Join = "Tree.Longevity")]
    public Guid? LongevityGuid
    {
      get => _longevityGuid;
      set => Set(ref _longevityGuid, value);
    }

    [Column(Join = "Tree.CodominantsDescription")]
    public Guid? CodominantsDescriptionGuid
    {
      get => _codominantsDescriptionGuid;
      set => Set(ref _codominantsDescriptionGuid, value);
    }

    [Column(Join = "Tree.Compaction")]
    public Guid? CompactionGuid
    {
      get => _compactionGuid;
      set => Set(ref _compactionGuid, value);
    }

    [Column(Join = "Tree.SurfaceSealing")]
    public Guid? SurfaceSealingGuid
    {
      get => _surfaceSealingGuid;
      set => Set(ref _surfaceSealingGuid, value);
    }

    [Column(Join = "Tree.TreeSite")]
    public Guid? TreeSiteGuid
    {
      get => _treeSiteGuid;
      set => Set(ref _treeSiteGuid, value);
    }

    [Column(Join = "Tree.SafetyExpectation")]
    public Guid? SafetyExpectationGuid
    {
      get => _safetyExpectationGuid;
      set => Set(ref _safetyExpectationGuid, value);
    }

    [Column(Join = "Tree.Location")]
    public Guid? LocationGuid
    {
      get => _locationGuid;
      set => Set(ref _locationGuid, value);
    }

    [Column(Join = "Tree.TrafficFrequency")]
    public Guid? TrafficFrequencyGuid
    {
      get => _trafficFrequencyGuid;
      set => Set(ref _trafficFrequencyGuid, value);
    }

    [Column(Join = "Tree.HistoricalValue")]
    public Guid? HistoricalValueGuid
    {
      get => _historicalValueGuid;
      set => Set(ref _historicalValueGuid, value);
    }

    [Column(Join = "Tree.ProtectionStatus")]
    public Guid? ProtectionStatusGuid
    {
      get => _protectionStatusGuid;
      set => Set(ref _protectionStatusGuid, value);
    }

    [Column(Join = "Tree.Owner")]
    public Guid? OwnerGuid
    {
      get => _ownerGuid;
      set => Set(ref _ownerGuid, value);
    }

    [Column(Join = "Tree.Neighborhood")]
    public Guid? NeighborhoodGuid
    {
      get => _neighborhoodGuid;
      set => Set(ref _neighborhoodGuid, value);
    }

    [Column(Join = "Tree.HealthHazard")]
    public Guid? HealthHazardGuid
    {
      get => _healthHazardGuid;
      set => Set(ref _healthHazardGuid, value);
    }

    public Guid? ShootLengthGuid
    {
      get => _shootLengthGuid;
      set => Set(ref _shootLengthGuid, value);
    }

    [Column(Join = "Tree.ShootGrowth")]
    public Guid? ShootGrowthGuid
    {
      get => _shootGrowthGuid;
      set => Set(ref _shootGrowthGuid, value);
    }

    [Column(Join = "Tree.StemGrowth")]
    public Guid? StemGrowthGuid
    {
      get => _stemGrowthGuid;
      set => Set(ref _stemGrowthGuid, value);
    }

    [Column(Join = "Tree.ShootPattern")]
    public Guid? ShootPatternGuid
    {
      get => _shootPatternGuid;
      set => Set(ref _shootPatternGuid, value);
    }

    [Column(Join = "Tree.BudQuantity")]
    public Guid? BudQuantityGuid
    {
      get => _budQuantityGuid;
      set => Set(ref _budQuantityGuid, value);
    }

    [Column(Join = "Tree.CrownSector")]
    public Guid? CrownSectorGuid
    {
      get => _crownSectorGuid;
      set => Set(ref _crownSectorGuid, value);
    }

    [Column(Join = "Tree.CrownLevel")]
    public Guid? CrownLevelGuid
    {
      get => _crownLevelGuid;
      set => Set(ref _crownLevelGuid, value);
    }

    [Column(Join = "Tree.StemFlux")]
    public Guid? StemFluxGuid
    {
      get => _stemFluxGuid;
      set => Set(ref _stemFluxGuid, value);
    }

    [Column(Join = "Tree.StemSpreecles")]
    public Guid? StemSpreclesGuid
    {
      get => _stemSpreclesGuid;
      set => Set(ref _stemSpreclesGuid, value);
    }

    [Column(Join = "Tree.Defoliation")]
    public Guid? DefoliationGuid
    {
      get => _defoliationGuid;
      set => Set(ref _defoliationGuid, value);
    }

    [Column(Join = "Tree.Bark")]
    public Guid? BarkGuid
    {
      get => _barkGuid;
      set => Set(ref _barkGuid, value);
    }

    [Column(Join = "Tree.Branches")]
    public Guid? BranchesGuid
    {
      get => _branchesGuid;
      set => Set(ref _branchesGuid, value);
    }

    [Column(Join = "Tree.CrownShape")]
    public Guid? CrownShapeGuid
    {
      get => _crownShapeGuid;
      set => Set(ref _crownShapeGuid, value);
    }

    [Column(Join = "Tree.RootSystem")]
    public Guid? RootSystemGuid
    {
      get => _rootSystemGuid;
      set => Set(ref _rootSystemGuid, value);
    }

    [Column(Join = "Tree.BioticDamage")]
    public Guid? BioticDamageGuid
    {
      get => _bioticDamageGuid;
      set => Set(ref _bioticDamageGuid, value);
    }

    [Column(Join = "Tree.AbioticDamage")]
    public Guid? AbioticDamageGuid
    {
      get => _abioticDamageGuid;
      set => Set(ref _abioticDamageGuid, value);
    }

    [Column(Join = "Tree.TreeAssociate")]
    public Guid? TreeAssociateGuid
    {
      get => _treeAssociateGuid;
      set => Set(ref _treeAssociateGuid, value);
    }

    [Column(Join = "TreeGroup.GroupType", Position = 3)]
    public Guid? GroupTypeGuid
    {
      get => _groupTypeGuid;
      set => Set(ref _groupTypeGuid, value);
    }

    [Column(Join = "Shrub.ShrubHeightClass", Position = 2)]
    public Guid? ShrubHeightClassGuid
    {
      get => _shrubHeightClassGuid;
      set => Set(ref _shrubHeightClassGuid, value);
    }

    [Column(Join = "Shrub.ShrubDamage", Position = 4)]
    public Guid? ShrubDamageGuid
    {
      get => _shrubDamageGuid;
      set => Set(ref _shrubDamageGuid, value);
    }

    [Column(Join = "Shrub.ShrubType", Position = 3)]
    public Guid? ShrubTypeGuid
    {
      get => _shrubTypeGuid;
      set => Set(ref _shrubTypeGuid, value);
    }

    /// <summary>
    /// Assigned only in joined mode, one work per row; the setter names RowAlert because that flag
    /// reads from the work.
    /// </summary>
    public WorkTableDto Work
    {
      get => _work;
      internal set
      {
        Set(ref _work, value, new[] { "RowAlert" });
      }
    }

    public PathogenTableDto Pathogen
    {
      get => _pathogen;
      private set => Set(ref _pathogen, value);
    }

    public GroupPlantSpeciesTableDto GroupPlantSpecies
    {
      get => _groupPlantSpecies;
      private set => Set(ref _groupPlantSpecies, value);
    }

    /// <summary>
    /// Filled only outside joined mode, and only when the item has at least one work, sorted by
    /// WorkPriorityComparer.
    /// </summary>
    public ObservableCollection<WorkTableDto> WorkList
    {
      get => _workList;
      private set => Set(ref _workList, value);
    }

    public ObservableCollection<PathogenTableDto> PathogenList
    {
      get => _pathogenList;
      private set => Set(ref _pathogenList, value);
    }

    public ObservableCollection<GroupPlantSpeciesTableDto> GroupPlantSpeciesList
    {
      get => _groupPlantSpeciesList;
      private set => Set(ref _groupPlantSpeciesList, value);
    }
    #endregion

    #region Methods
    /// <summary>
    /// Checks the entity class that matches Type for a property of that name, so a tree-only column
    /// is reported as unavailable on shrubs or groups; an unknown type gives false.
    /// </summary>
    public bool PropertyAvailable(string propertyName)
    {
      switch (Type)
      {
        case InventoryItemTypes.Tree:
          return typeof(Tree).HasProperty(propertyName);
        case InventoryItemTypes.TreeGroup:
          return typeof(TreeGroup).HasProperty(propertyName);
        case InventoryItemTypes.Shrub:
          return typeof(Shrub).HasProperty(propertyName);
        case InventoryItemTypes.ShrubGroup:
          return typeof(ShrubGroup).HasProperty(propertyName);
        default:
          return false;
      }
    }

    /// <summary>
    /// Routes one edited cell by the table its column belongs to. Columns of any table not listed
    /// here, such as level columns, are not saved.
    /// </summary>
    public async Task Save(Controls.TableColumn column, IRepository repository, List<InventoryItemTableDto> duplicateItems, bool autoUpdateInspectionDate)
    {
      switch (column.DatabaseTable)
      {
        case Controls.TableColumn.Tables.InventoryItem:
          await SaveInventoryItem(column, repository, duplicateItems, autoUpdateInspectionDate);
          break;
        case Controls.TableColumn.Tables.TreeWork:
          // Child rows are saved only when this row holds one, which happens only in joined mode,
          // and they never receive the duplicate rows.
          if (Work != null)
            await Work.Save(column, repository, null, autoUpdateInspectionDate);
          break;
        case Controls.TableColumn.Tables.Pathogen:
          if (Pathogen != null)
            await Pathogen.Save(column, repository, null, autoUpdateInspectionDate);
          break;
        case Controls.TableColumn.Tables.GroupPlantSpecies:
          if (GroupPlantSpecies != null)
            await GroupPlantSpecies.Save(column, repository, null, autoUpdateInspectionDate);
          break;
        case Controls.TableColumn.Tables.Udf:
          await SaveUdf(column, repository, duplicateItems, autoUpdateInspectionDate);
          break;
      }
    }

    /// <summary>
    /// Builds a new row and maps this row's values onto it with MapTo; FromDataSet uses it to give
    /// each linked child entry its own row in joined mode.
    /// </summary>
    public InventoryItemTableDto Clone()
    {
      var result = new InventoryItemTableDto();
      this.MapTo(result);
      return result;
    }

    /// <summary>
    /// Copies one inventory column from this row onto the stored entity, optionally recomputes
    /// ratings and stamps the inspection, saves, and then refreshes this row and any duplicate rows
    /// from the result.
    /// </summary>
    private async Task SaveInventoryItem(Controls.TableColumn column, IRepository repository, List<InventoryItemTableDto> duplicateItems, bool autoUpdateInspectionDate)
    {
      if (column.DatabaseTable != Controls.TableColumn.Tables.InventoryItem)
        throw new InvalidOperationException("This item cannot be saved.");

      // If no entity has this Guid, the method does nothing and the edit is silently lost.
      var inventoryItem = await repository.GetAsync<InventoryItem>(Guid);
      if (inventoryItem != null)
      {
        // Both sides are matched by the column's database name, so the DTO property and the entity
        // property must have the same name for the edit to reach the database.
        var sourcePropertyInfo = GetType().GetPropertyInfo(column.DatabaseColumnName);
        var targetPropertyInfo = inventoryItem.GetType().GetPropertyInfo(column.DatabaseColumnName);

        if (sourcePropertyInfo != null && sourcePropertyInfo.CanRead && targetPropertyInfo != null && targetPropertyInfo.CanWrite)
        {
          var value = sourcePropertyInfo.GetValue(this);
          // When the entity uses a nullable bool and the row holds a plain bool, false is stored
          // as null; for example, an unchecked Cabling cell writes null and a checked one writes
          // true.
          if (targetPropertyInfo.PropertyType == typeof(bool?) && value is bool)
          {
            var boolValue = (bool)value;
            if (!boolValue)
              value = null;
          }

          // A required column never writes null, so clearing a required cell leaves the stored
          // value as it was, while optional columns can be cleared.
          if (!column.IsRequired || value != null)
          {
            inventoryItem.SetPropertyValue(targetPropertyInfo, value);
          }

          // Ratings are recomputed on the entity before the change check below, so a recalculated
          // DamageDegree or TotalResult counts as a change and is saved in the same call.
          if (column.AutoUpdateField != RatingUpdateFields.None)
          {
            UpdateRatingFields(inventoryItem, column.AutoUpdateField);
          }

          // The inspector from the program settings and the current time are stamped only when the
          // context reports pending changes, so re-entering an unchanged value does not update the
          // inspection.
          if (autoUpdateInspectionDate && repository.Context.HasChanges())
          {
            inventoryItem.Inspector = Program.Settings.Inspector;
            inventoryItem.InspectionDate = DateTime.Now;
          }

          await repository.SaveAsync();
          // Maps the saved entity back onto this row using the entity type's base type, so
          // recalculated ratings and the new inspection stamp show up in the table.
          inventoryItem.MapTo(inventoryItem.GetType().BaseType, this, GetType());
          // Renaming the tag also updates the multimedia prefix for this item; this reads
          // Project.ModelObject, so the row must have been built with a project.
          if (column.DatabaseColumnName == "Tag")
          {
            await repository.Database.Multimedia.UpdateInventoryItemPrefix(
              Project.ModelObject, new List<Guid> { Guid }
            );
          }
        }

        // Other rows standing for the same item, such as joined clones, receive the same value so
        // the table stays consistent without reloading; this is skipped when there is no entity or
        // no writable property.
        if (duplicateItems != null && duplicateItems.Count > 0 && sourcePropertyInfo != null && sourcePropertyInfo.CanWrite)
        {
          // Read again after the map-back, so duplicate rows get the value as this row now holds
          // it.
          var value = sourcePropertyInfo.GetValue(this);
          foreach (var dupItem in duplicateItems)
          {
            if (!column.IsRequired || value != null)
            {
              dupItem.SetPropertyValue(sourcePropertyInfo, value);
            }

            if (column.AutoUpdateField != RatingUpdateFields.None)
            {
              dupItem.DamageDegree = DamageDegree;
              dupItem.TotalResult = TotalResult;
            }
          }
        }
      }
    }

    /// <summary>
    /// Stores the value of one user-defined field for this item, creating the stored record on
    /// first use and adding new values to list options.
    /// </summary>
    private async Task SaveUdf(Controls.TableColumn column, IRepository repository, List<InventoryItemTableDto> duplicateItems, bool autoUpdateInspectionDate)
    {
      if (column.DatabaseTable != Controls.TableColumn.Tables.Udf)
        throw new InvalidOperationException("This item cannot be saved.");

      // The text after the last "_" in the column name must parse as a GUID; otherwise the Guid
      // constructor throws.
      var udfSettingsGuidString = column.DatabaseColumnName.Tail("_");
      var udfSettingsGuid = new Guid(udfSettingsGuidString);

      // UdfData is loaded with the item so an existing record for this field can be found without
      // another query.
      var inventoryItem = await repository.GetQueryable<InventoryItem>()
        .Where(x => x.Guid == Guid)
        .Include(x => x.UdfData)
        .FirstOrDefaultAsync();
      var udfSettings = await repository.GetQueryable<ProjectUdfSettings>()
        .Where(x => x.Guid == udfSettingsGuid)
        .Include(x => x.UdfOptions)
        .FirstOrDefaultAsync();
      // Nothing is saved unless the item, the field settings and a value for this field in Udf all
      // exist.
      if (inventoryItem != null && udfSettings != null && Udf.ContainsKey(udfSettingsGuidString))
      {
        // A field that is not enabled for the item's type is skipped entirely: no record is
        // written, no duplicates are updated and no inspection stamp is made.
        if (inventoryItem.Type == InventoryItemTypes.Tree && !udfSettings.ForTree ||
            inventoryItem.Type == InventoryItemTypes.TreeGroup && !udfSettings.ForTreeGroup ||
            inventoryItem.Type == InventoryItemTypes.Shrub && !udfSettings.ForShrub ||
            inventoryItem.Type == InventoryItemTypes.ShrubGroup && !udfSettings.ForShrubGroup)
          return;

        // Finds the one record per item and field, or inserts it if this is the first value ever
        // entered.
        var udfData = inventoryItem.UdfData.FirstOrDefault(x => x.UdfSettingsGuid == udfSettingsGuid);
        if (udfData == null)
        {
          udfData = new InventoryItemUdfData { InventoryItemGuid = Guid, UdfSettingsGuid = udfSettingsGuid };
          repository.Insert(udfData);
        }

        udfData.Value = Udf[udfSettingsGuidString];
        // Duplicate rows get the value even when their dictionary has no key for it yet.
        if (duplicateItems != null)
        {
          foreach (var dupItem in duplicateItems)
          {
            if (dupItem.Udf.ContainsKey(udfSettingsGuidString))
              dupItem.Udf[udfSettingsGuidString] = Udf[udfSettingsGuidString];
            else
              dupItem.Udf.Add(udfSettingsGuidString, Udf[udfSettingsGuidString]);

            // Changing a dictionary entry raises no notification by itself, so the Udf property is
            // announced for each duplicate row.
            dupItem.OnPropertyChanged(nameof(Udf));
          }
        }

        // In option-or-add mode, a non-empty value that is not yet an option is added both to the stored
        // options and to the column's own option list, so it can be picked right away without
        // reloading.
        if (udfSettings.Mode == UdfSettings.UdfSettingsModes.OptionOrAddCustom && !string.IsNullOrEmpty(udfData.Value) && !udfSettings.UdfOptions.Any(x => x.Value == udfData.Value))
        {
          udfSettings.UdfOptions.Add(new UdfOption { UdfSettingsGuid = udfSettings.Guid, Value = udfData.Value });
          column.ProjectUdfSettings.UdfOptionsList.Add(new UdfOptionDto(null) { Value = udfData.Value });
        }

        // Same rule as for inventory columns: only a real pending change, including a new record
        // or option, updates the inspector and date.
        if (autoUpdateInspectionDate && repository.Context.HasChanges())
        {
          inventoryItem.Inspector = Program.Settings.Inspector;
          inventoryItem.InspectionDate = DateTime.Now;
        }

        await repository.SaveAsync();
        // Refreshes this row from the saved entity; the Udf dictionary already holds the value
        // entered.
        inventoryItem.MapTo(inventoryItem.GetType().BaseType, this, GetType());
      }
    }

    /// <summary>
    /// Trees get DamageDegree and TotalResult derived from their ratings, while other item types
    /// only copy Vigor into TotalResult. A DamageDegree request on a non-tree changes nothing.
    /// </summary>
    private void UpdateRatingFields(InventoryItem inventoryItem, RatingUpdateFields autoUpdateField)
    {
      if (inventoryItem is Tree tree)
      {
        switch (autoUpdateField)
        {
          case RatingUpdateFields.DamageDegree:
            // The damage degree must be recomputed first, because the total result takes it as one
            // of its inputs.
            UpdateDamageDegree(tree);
            UpdateTotalResult(tree);
            break;
          case RatingUpdateFields.TotalResult:
            UpdateTotalResult(tree);
            break;
        }
      }
      else
      {
        switch (autoUpdateField)
        {
          case RatingUpdateFields.TotalResult:
            inventoryItem.TotalResult = inventoryItem.Vigor;
            break;
        }
      }
    }

    /// <summary>
    /// Takes the worst of the twenty damage ratings, with null counting as 0; for example,
    /// StemDecay 3, RootCracks 2 and all others null give 3. The result is never null, and all
    /// nulls give 0.
    /// </summary>
    private void UpdateDamageDegree(Tree tree)
    {
      tree.DamageDegree = new List<int>
      {
        tree.CrownBarkDamage ?? 0,
        tree.CrownCracks ?? 0,
        tree.CrownDecay ?? 0,
        tree.CrownGrowthDeficits ?? 0,
        tree.CrownWounds ?? 0,
        tree.CrownbaseBarkDamage ?? 0,
        tree.CrownbaseCracks ?? 0,
        tree.CrownbaseDecay ?? 0,
        tree.CrownbaseGrowthDeficits ?? 0,
        tree.CrownbaseWounds ?? 0,
        tree.StemBarkDamage ?? 0,
        tree.StemCracks ?? 0,
        tree.StemDecay ?? 0,
        tree.StemGrowthDeficits ?? 0,
        tree.StemWounds ?? 0,
        tree.RootBarkDamage ?? 0,
        tree.RootCracks ?? 0,
        tree.RootDecay ?? 0,
        tree.RootGrowthDeficits ?? 0,
        tree.RootWounds ?? 0,
      }.Max();
    }

    /// <summary>
    /// Takes the worst of codominants, deadwood, vigor, vitality and damage degree, with null as 0;
    /// for example, Vigor 2 and DamageDegree 4 give 4, which sets TotalResultAlert once mapped
    /// back.
    /// </summary>
    private void UpdateTotalResult(Tree tree)
    {
      tree.TotalResult = new List<int>
      {
        tree.Codominants ?? 0,
        tree.Deadwood ?? 0,
        tree.Vigor ?? 0,
        tree.Vitality ?? 0,
        tree.DamageDegree ?? 0,
      }.Max();
    }


    private void Set<T>(ref T field, T value, string[] alsoChanged = null, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
      if (EqualityComparer<T>.Default.Equals(field, value))
        return;

      field = value;
      OnPropertyChanged(propertyName);
      if (alsoChanged != null)
        foreach (var name in alsoChanged)
          OnPropertyChanged(name);
    }
    #endregion

    #region Static Methods
    /// <summary>
    /// Create <see cref="InventoryItemTableDto"/> based on input data.
    /// </summary>
    /// <param name="data">Input data.</param>
    /// <param name="columns">List of currently visibile columns in <see cref="TableView"/>.</param>
    /// <param name="project"></param>
    /// <param name="levels">Flattened level list of current project.</param>
    /// <param name="joined">One row is created for each work, pathogen and group plant species item.</param>
    /// <param name="trimTime">Removes time part from date columns.</param>
    /// <returns></returns>
    public static List<InventoryItemTableDto> FromDataSet(
      DataSet data, IList<IDataItem> columns, ProjectDto project, List<LevelDto> levels, bool joined, bool trimTime = false
    )
    {
      var result = new List<InventoryItemTableDto>();

      // Flattens the level tree in pre-order and keys it by GUID text, so FromDataRow can resolve
      // a level cell directly; duplicate level GUIDs would make ToDictionary throw.
      var levelsDict = levels.FlattenPreOrder(x => x.ChildItems).ToDictionary(x => x.Guid.ToString(), x => x);

      // Each child row type receives only the columns of its own table when it is built from its
      // data row.
      var workSettings = columns.Where(x => x.DatabaseTable == Controls.TableColumn.Tables.TreeWork).ToList();
      var pathogenSettings = columns.Where(x => x.DatabaseTable == Controls.TableColumn.Tables.Pathogen).ToList();
      var groupPlantSpeciesSettings = columns.Where(x => x.DatabaseTable == Controls.TableColumn.Tables.GroupPlantSpecies).ToList();

      var workPriorityComparer = new WorkPriorityComparer(project);

      var inventoryItemTable = data.Tables["D_InventoryItem"];
      // With no rows or no visible columns, the result is an empty list.
      if (inventoryItemTable.Rows.Count > 0 && columns.Count > 0)
      {
        foreach (DataRow row in inventoryItemTable.Rows)
        {
          var works = new List<WorkTableDto>();
          var pathogens = new List<PathogenTableDto>();
          var groupPlantSpecies = new List<GroupPlantSpeciesTableDto>();
          // Child rows are read only through relations the DataSet actually defines, so an item
          // with no relation gets empty child lists.
          if (data.Relations.Contains("Work"))
          {
            var workRows = row.GetChildRows("Work");
            foreach (var workRow in workRows)
            {
              works.Add(WorkTableDto.FromDataRow(workRow, workSettings, trimTime));
            }
          }

          if (data.Relations.Contains("Pathogen"))
          {
            var pathogenRows = row.GetChildRows("Pathogen");
            foreach (var pathogenRow in pathogenRows)
            {
              pathogens.Add(PathogenTableDto.FromDataRow(pathogenRow, pathogenSettings, trimTime));
            }
          }

          if (data.Relations.Contains("GroupPlantSpecies"))
          {
            var groupRows = row.GetChildRows("GroupPlantSpecies");
            foreach (var groupRow in groupRows)
            {
              groupPlantSpecies.Add(GroupPlantSpeciesTableDto.FromDataRow(groupRow, groupPlantSpeciesSettings, trimTime));
            }
          }

          var dto = FromDataRow(row, columns, project, levelsDict, trimTime);
          if (joined)
          {
            // One row per item, or as many as its longest child list; for example, 3 works, 1
            // pathogen and 0 species give 3 rows.
            var itemsPerId = new List<int> { 1, works.Count, pathogens.Count, groupPlantSpecies.Count }.Max();

            for (var i = 0; i < itemsPerId; i++)
            {
              // The first rows are clones taken before the original gets any children, and the
              // original goes last, so no row inherits another row's children. In the example, row
              // 1 gets work 1 and the pathogen, row 2 gets work 2, and row 3 gets work 3. Pop
              // returns null once a list is exhausted.
              var element = i + 1 < itemsPerId ? dto.Clone() : dto;
              element.Work = Pop(works);
              element.Pathogen = Pop(pathogens);
              element.GroupPlantSpecies = Pop(groupPlantSpecies);

              // Each child points to the row that shows it, not to the original, so saving through
              // a child reaches the right row.
              if (element.Work != null) element.Work.InventoryItem = element;
              if (element.GroupPlantSpecies != null) element.GroupPlantSpecies.InventoryItem = element;
              if (element.Pathogen != null) element.Pathogen.InventoryItem = element;

              result.Add(element);
            }
          }
          else
          {
            // Without joining, there is one row per item, and its children are kept as lists that
            // are assigned only when non-empty.
            if (works.Count > 0)
            {
              works.ForEach(x => x.InventoryItem = dto);
              // Works are ordered descending by WorkPriorityComparer; pathogens and species keep
              // the order the relation returns them in.
              dto.WorkList = works.OrderByDescending(x => x, workPriorityComparer).ToObservableCollection();
            }

            if (pathogens.Count > 0)
            {
              pathogens.ForEach(x => x.InventoryItem = dto);
              dto.PathogenList = pathogens.ToObservableCollection();
            }

            if (groupPlantSpecies.Count > 0)
            {
              groupPlantSpecies.ForEach(x => x.InventoryItem = dto);
              dto.GroupPlantSpeciesList = groupPlantSpecies.ToObservableCollection();
            }

            result.Add(dto);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Fills one row from a data row, using only data columns whose name matches the alias of a
    /// visible column; all other data columns are ignored.
    /// </summary>
    private static InventoryItemTableDto FromDataRow(DataRow row, IList<IDataItem> columns, ProjectDto project, Dictionary<string, LevelDto> levelsDict, bool trimTime = false)
    {
      var result = new InventoryItemTableDto
      {
        Project = project,
      };
      // Every level setting of the project gets a key with a null value, so the row has an entry
      // even when its level cell is empty.
      foreach (var levelSettings in project.LevelSettings)
      {
        result.Levels.Add(levelSettings.Guid.ToString(), null);
      }

      foreach (DataColumn dataColumn in row.Table.Columns)
      {
        var column = columns.FirstOrDefault(x => x.DatabaseAlias == dataColumn.ColumnName);
        if (column != null)
        {
          object item = null;
          PropertyInfo property = null;
          switch (column.DatabaseTable)
          {
            // Only inventory item columns go through the property path below; level and UDF cells
            // are stored in their dictionaries and leave item null.
            case Controls.TableColumn.Tables.InventoryItem:
              item = result;
              property = column.ValuePropertyInfo;
              break;
            case Controls.TableColumn.Tables.Level:
              // The cell holds a level GUID; an empty cell or one not found among the project's
              // levels leaves that level entry unchanged.
              var levelGuid = row[dataColumn]?.ToString();
              var projectLevelNumber = column.DatabaseAlias.Tail("_");
              if (!string.IsNullOrEmpty(levelGuid) && levelsDict.ContainsKey(levelGuid))
              {
                result.Levels[projectLevelNumber] = levelsDict[levelGuid];
              }
              break;
            case Controls.TableColumn.Tables.Udf:
              var udfSettingsGuid = column.DatabaseAlias.Tail("_");
              // If two columns share a UDF key, the first one read wins.
              if (!result.Udf.ContainsKey(udfSettingsGuid))
              {
                var value = row[dataColumn].ConvertDbValue(typeof(string)) as string;
                result.Udf.Add(udfSettingsGuid, value);
              }
              break;
          }

          if (item != null && property != null && property.CanWrite)
          {
            // The database value is converted to the property's type; with trimTime set, a date
            // such as 14:30 on a given day becomes midnight of that day.
            var value = row[dataColumn].ConvertDbValue(property);
            if (trimTime && value is DateTime dateTime)
              value = dateTime.Date;

            // Edge case when rating columns have null value.
            // Use 0 as default.
            if (column.IsRatingColumn && value == null)
              value = 0;

            item.SetPropertyValue(property, value);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Removes and returns the first element, which keeps child entries in their original order; an
    /// empty list yields the type's default value and stays unchanged.
    /// </summary>
    private static T Pop<T>(List<T> list)
    {
      var result = list.FirstOrDefault();
      list.Remove(result);
      return result;
    }
    #endregion
  }
}
