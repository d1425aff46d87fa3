/*
 * Holds one tree record's editable values as change-notifying properties and moves them between
 * the stored Tree model and the editing screen. Loading runs through MapFromModelObject for plain
 * values, MapLookuptables to turn stored Guids back into the project's lookup entries, and
 * MapRelations to build one pathogen entry per stored pathogen. Saving runs the other way: the
 * parameterless MapToModelObject writes values and lookup Guids, and the repository overload
 * reconciles the stored pathogen records with the edited list by deleting, updating or adding.
 * Stem circumferences have no storage of their own; they are computed from the three stem
 * diameters, and writing one rewrites its diameter. Copy builds a fresh tree that reuses a chosen
 * subset of these values.
 */
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.App.Model.Dto
{
    /// <summary>
    /// Tree-specific editing object that reads and writes inherited members such as Height,
    /// HabitatDto, HabitatValueDto, AmenityValueDto, InspectionCycleDto and TotalResult alongside
    /// the fields declared here. Its mapping methods work only when ModelObject is a Tree, because
    /// they all go through TreeModelObject.
    /// </summary>
    internal class TreeDto : InventoryItemDto, Interfaces.IInventoryItemSingleDto
    {
        /// <summary>
        /// Passes the model to the base, then watches this object's own PropertyChanged. Each time
        /// a non-null PlantSpeciesDto is assigned, it subscribes PlantSpeciesDto_PropertyChanged to
        /// that entry's DisplayText, so renaming the species later refreshes Species.
        /// PropertyChangedEventManager keeps only a weak reference to the listener, so the species
        /// entry does not keep this tree object alive. Assigning null subscribes nothing.
        /// </summary>
        public TreeDto(Tree tree) : base(tree)
        {
            PropertyChanged += (o, e) =>
            {
                // Runs after the PlantSpeciesDto setter has stored the new value, so the property
                // already returns the new entry here. Assigning the same instance again never gets
                // this far, because the setter returns early on equality.
                if (e.PropertyName == nameof(PlantSpeciesDto) && PlantSpeciesDto != null)
                {
                    System.ComponentModel.PropertyChangedEventManager.AddHandler(PlantSpeciesDto, PlantSpeciesDto_PropertyChanged, nameof(PlantSpeciesDto.DisplayText));
                }
            };
        }

        /// <summary>
        /// The "as" cast yields null when the base model is not a Tree. Every mapping method below
        /// dereferences this value directly, so in that case they would throw
        /// NullReferenceException.
        /// </summary>
        public Tree TreeModelObject => ModelObject as Tree;

        /// <summary>
        /// Read through the species lookup entry, and null when no species is chosen. Change
        /// notifications for it come from two places: the PlantSpeciesDto setter and a DisplayText
        /// change on the chosen entry.
        /// </summary>
        public override string Species => PlantSpeciesDto?.DisplayText;

        public override InventoryItemTypes Type => InventoryItemTypes.Tree;

        /// <summary>
        /// True only when both coordinates are present. For example, latitude 48.2 with longitude
        /// null gives false. GpsHeight plays no part.
        /// </summary>
        public override bool HasLocation => GpsLatitude.HasValue && GpsLongitude.HasValue;

        #region Properties

        private decimal? gpsLatitude;
        public decimal? GpsLatitude
        {
            get => gpsLatitude;
            set
            {
                // An equal value returns before any notification, and for nullable decimals null
                // equals null. Only a real change raises HasLocation followed by GpsLatitude,
                // because the derived flag depends on this field.
                if (gpsLatitude == value) return;
                gpsLatitude = value;
                OnPropertyChanged(nameof(HasLocation));
                OnPropertyChanged();
            }
        }

        private decimal? gpsLongitude;
        public decimal? GpsLongitude
        {
            get => gpsLongitude;
            set
            {
                // Mirrors GpsLatitude: any change here can flip HasLocation, so HasLocation is
                // announced together with GpsLongitude.
                if (gpsLongitude == value) return;
                gpsLongitude = value;
                OnPropertyChanged(nameof(HasLocation));
                OnPropertyChanged();
            }
        }

        private decimal? gpsHeight;
        public decimal? GpsHeight
        {
            get => gpsHeight;
            set
            {
                if (gpsHeight == value) return;
                gpsHeight = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// From here on, the plain measurement setters share one pattern: compare, store, and
        /// notify only on change. Nullable comparison treats a value and null as different, so
        /// clearing a field still raises PropertyChanged.
        /// </summary>
        private decimal? stemHeight;
        public decimal? StemHeight
        {
            get => stemHeight;
            set
            {
                if (stemHeight == value) return;
                stemHeight = value;
                OnPropertyChanged();
            }
        }

        private decimal? crownDiam;
        public decimal? CrownDiam
        {
            get => crownDiam;
            set
            {
                if (crownDiam == value) return;
                crownDiam = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Four separate crown diameter fields besides CrownDiam. Each is stored and notified on
        /// its own, and nothing here derives one from the others or from CrownDiam.
        /// </summary>
        private decimal? crownDiam1;
        public decimal? CrownDiam1
        {
            get => crownDiam1;
            set
            {
                if (crownDiam1 == value) return;
                crownDiam1 = value;
                OnPropertyChanged();
            }
        }

        private decimal? crownDiam2;
        public decimal? CrownDiam2
        {
            get => crownDiam2;
            set
            {
                if (crownDiam2 == value) return;
                crownDiam2 = value;
                OnPropertyChanged();
            }
        }

        private decimal? crownDiam3;
        public decimal? CrownDiam3
        {
            get => crownDiam3;
            set
            {
                if (crownDiam3 == value) return;
                crownDiam3 = value;
                OnPropertyChanged();
            }
        }

        private decimal? crownDiam4;
        public decimal? CrownDiam4
        {
            get => crownDiam4;
            set
            {
                if (crownDiam4 == value) return;
                crownDiam4 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A diameter change also announces the matching circumference. StemCirc1 has no field and
        /// is recomputed from this value on every read, so a bound control would otherwise show a
        /// stale circumference.
        /// </summary>
        private decimal? stemDiam1;
        public decimal? StemDiam1
        {
            get => stemDiam1;
            set
            {
                if (stemDiam1 == value) return;
                stemDiam1 = value;
                OnPropertyChanged(nameof(StemCirc1));
                OnPropertyChanged();
            }
        }

        private decimal? stemDiam2;
        public decimal? StemDiam2
        {
            get => stemDiam2;
            set
            {
                if (stemDiam2 == value) return;
                stemDiam2 = value;
                OnPropertyChanged(nameof(StemCirc2));
                OnPropertyChanged();
            }
        }

        private decimal? stemDiam3;
        public decimal? StemDiam3
        {
            get => stemDiam3;
            set
            {
                if (stemDiam3 == value) return;
                stemDiam3 = value;
                OnPropertyChanged(nameof(StemCirc3));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Circumference view of StemDiam1. Each read converts the diameter through the
        /// DiameterToCircumference extension and returns an int?. A write converts back with
        /// CircumferenceToDiameter and stores the result in StemDiam1, whose setter raises
        /// StemCirc1 and StemDiam1; the call below then raises StemCirc1 a second time.
        /// </summary>
        public int? StemCirc1
        {
            get => StemDiam1.DiameterToCircumference();
            set
            {
                // Compares against the freshly computed circumference, so writing back the value a
                // read just returned changes nothing. If the converted diameter equals the current
                // one, the StemDiam1 setter returns early and only the StemCirc1 notification
                // below is sent.
                if (StemCirc1 == value) return;
                StemDiam1 = value.CircumferenceToDiameter();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same conversion pair as StemCirc1, bound to StemDiam2, which raises StemCirc2 whenever
        /// the diameter itself is edited.
        /// </summary>
        public int? StemCirc2
        {
            get => StemDiam2.DiameterToCircumference();
            set
            {
                if (StemCirc2 == value) return;
                StemDiam2 = value.CircumferenceToDiameter();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same for the third stem. All three circumference properties go through the same two
        /// extensions, so changing either extension changes every stem's displayed or stored value.
        /// </summary>
        public int? StemCirc3
        {
            get => StemDiam3.DiameterToCircumference();
            set
            {
                if (StemCirc3 == value) return;
                StemDiam3 = value.CircumferenceToDiameter();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Integer ratings such as this one are stored exactly as given: no range is checked here,
        /// and null stands for "not rated".
        /// </summary>
        private int? vitality;
        public int? Vitality
        {
            get => vitality;
            set
            {
                if (vitality == value) return;
                vitality = value;
                OnPropertyChanged();
            }
        }

        private int? deadwood;
        public int? Deadwood
        {
            get => deadwood;
            set
            {
                if (deadwood == value) return;
                deadwood = value;
                OnPropertyChanged();
            }
        }

        private int? codominants;
        public int? Codominants
        {
            get => codominants;
            set
            {
                if (codominants == value) return;
                codominants = value;
                OnPropertyChanged();
            }
        }

        private int? damageDegree;
        public int? DamageDegree
        {
            get => damageDegree;
            set
            {
                if (damageDegree == value) return;
                damageDegree = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Three-state flags keep null apart from false in this object, so a question left
        /// unanswered is not turned into a "no".
        /// </summary>
        private bool? cabling;
        public bool? Cabling
        {
            get => cabling;
            set
            {
                if (cabling == value) return;
                cabling = value;
                OnPropertyChanged();
            }
        }

        private bool? publicSafety;
        public bool? PublicSafety
        {
            get => publicSafety;
            set
            {
                if (publicSafety == value) return;
                publicSafety = value;
                OnPropertyChanged();
            }
        }

        private int? stemCount;
        public int? StemCount
        {
            get => stemCount;
            set
            {
                if (stemCount == value) return;
                stemCount = value;
                OnPropertyChanged();
            }
        }

        private decimal? barkThickness;
        public decimal? BarkThickness
        {
            get => barkThickness;
            set
            {
                if (barkThickness == value) return;
                barkThickness = value;
                OnPropertyChanged();
            }
        }

        private decimal? crownBase;
        public decimal? CrownBase
        {
            get => crownBase;
            set
            {
                if (crownBase == value) return;
                crownBase = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The damage ratings repeat one set of five kinds (wounds, bark damage, decay, cracks,
        /// growth deficits) for crown, crown base, stem and roots. Each of the twenty is an
        /// independent field with its own notification, and none is derived from another.
        /// </summary>
        private int? crownWounds;
        public int? CrownWounds
        {
            get => crownWounds;
            set
            {
                if (crownWounds == value) return;
                crownWounds = value;
                OnPropertyChanged();
            }
        }

        private int? crownBarkDamage;
        public int? CrownBarkDamage
        {
            get => crownBarkDamage;
            set
            {
                if (crownBarkDamage == value) return;
                crownBarkDamage = value;
                OnPropertyChanged();
            }
        }

        private int? crownDecay;
        public int? CrownDecay
        {
            get => crownDecay;
            set
            {
                if (crownDecay == value) return;
                crownDecay = value;
                OnPropertyChanged();
            }
        }

        private int? crownCracks;
        public int? CrownCracks
        {
            get => crownCracks;
            set
            {
                if (crownCracks == value) return;
                crownCracks = value;
                OnPropertyChanged();
            }
        }

        private int? crownGrowthDeficits;
        public int? CrownGrowthDeficits
        {
            get => crownGrowthDeficits;
            set
            {
                if (crownGrowthDeficits == value) return;
                crownGrowthDeficits = value;
                OnPropertyChanged();
            }
        }

        private int? crownbaseWounds;
        public int? CrownbaseWounds
        {
            get => crownbaseWounds;
            set
            {
                if (crownbaseWounds == value) return;
                crownbaseWounds = value;
                OnPropertyChanged();
            }
        }

        private int? crownbaseBarkDamage;
        public int? CrownbaseBarkDamage
        {
            get => crownbaseBarkDamage;
            set
            {
                if (crownbaseBarkDamage == value) return;
                crownbaseBarkDamage = value;
                OnPropertyChanged();
            }
        }

        private int? crownbaseDecay;
        public int? CrownbaseDecay
        {
            get => crownbaseDecay;
            set
            {
                if (crownbaseDecay == value) return;
                crownbaseDecay = value;
                OnPropertyChanged();
            }
        }

        private int? crownbaseCracks;
        public int? CrownbaseCracks
        {
            get => crownbaseCracks;
            set
            {
                if (crownbaseCracks == value) return;
                crownbaseCracks = value;
                OnPropertyChanged();
            }
        }

        private int? crownbaseGrowthDeficits;
        public int? CrownbaseGrowthDeficits
        {
            get => crownbaseGrowthDeficits;
            set
            {
                if (crownbaseGrowthDeficits == value) return;
                crownbaseGrowthDeficits = value;
                OnPropertyChanged();
            }
        }

        private int? stemWounds;
        public int? StemWounds
        {
            get => stemWounds;
            set
            {
                if (stemWounds == value) return;
                stemWounds = value;
                OnPropertyChanged();
            }
        }

        private int? stemBarkDamage;
        public int? StemBarkDamage
        {
            get => stemBarkDamage;
            set
            {
                if (stemBarkDamage == value) return;
                stemBarkDamage = value;
                OnPropertyChanged();
            }
        }

        private int? stemDecay;
        public int? StemDecay
        {
            get => stemDecay;
            set
            {
                if (stemDecay == value) return;
                stemDecay = value;
                OnPropertyChanged();
            }
        }

        private int? stemCracks;
        public int? StemCracks
        {
            get => stemCracks;
            set
            {
                if (stemCracks == value) return;
                stemCracks = value;
                OnPropertyChanged();
            }
        }

        private int? stemGrowthDeficits;
        public int? StemGrowthDeficits
        {
            get => stemGrowthDeficits;
            set
            {
                if (stemGrowthDeficits == value) return;
                stemGrowthDeficits = value;
                OnPropertyChanged();
            }
        }

        private int? rootWounds;
        public int? RootWounds
        {
            get => rootWounds;
            set
            {
                if (rootWounds == value) return;
                rootWounds = value;
                OnPropertyChanged();
            }
        }

        private int? rootBarkDamage;
        public int? RootBarkDamage
        {
            get => rootBarkDamage;
            set
            {
                if (rootBarkDamage == value) return;
                rootBarkDamage = value;
                OnPropertyChanged();
            }
        }

        private int? rootDecay;
        public int? RootDecay
        {
            get => rootDecay;
            set
            {
                if (rootDecay == value) return;
                rootDecay = value;
                OnPropertyChanged();
            }
        }

        private int? rootCracks;
        public int? RootCracks
        {
            get => rootCracks;
            set
            {
                if (rootCracks == value) return;
                rootCracks = value;
                OnPropertyChanged();
            }
        }

        private int? rootGrowthDeficits;
        public int? RootGrowthDeficits
        {
            get => rootGrowthDeficits;
            set
            {
                if (rootGrowthDeficits == value) return;
                rootGrowthDeficits = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A single rating held apart from the per-part damage ratings above. Nothing here computes
        /// it from them.
        /// </summary>
        private int? reducedStability;
        public int? ReducedStability
        {
            get => reducedStability;
            set
            {
                if (reducedStability == value) return;
                reducedStability = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Foliage, twigs, branches and scaffolds are separate yes/no/unknown flags rather than one
        /// graded value, so any combination can be recorded.
        /// </summary>
        private bool? damageFoliage;
        public bool? DamageFoliage
        {
            get => damageFoliage;
            set
            {
                if (damageFoliage == value) return;
                damageFoliage = value;
                OnPropertyChanged();
            }
        }

        private bool? damageTwigs;
        public bool? DamageTwigs
        {
            get => damageTwigs;
            set
            {
                if (damageTwigs == value) return;
                damageTwigs = value;
                OnPropertyChanged();
            }
        }

        private bool? damageBranches;
        public bool? DamageBranches
        {
            get => damageBranches;
            set
            {
                if (damageBranches == value) return;
                damageBranches = value;
                OnPropertyChanged();
            }
        }

        private bool? damageScaffolds;
        public bool? DamageScaffolds
        {
            get => damageScaffolds;
            set
            {
                if (damageScaffolds == value) return;
                damageScaffolds = value;
                OnPropertyChanged();
            }
        }

        private bool? secondaryCrownGrowth;
        public bool? SecondaryCrownGrowth
        {
            get => secondaryCrownGrowth;
            set
            {
                if (secondaryCrownGrowth == value) return;
                secondaryCrownGrowth = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Lookup selections from here on use the static Equals. It treats two nulls as equal,
        /// returns early for the same instance, and otherwise falls back to the entry type's own
        /// Equals. The entry is held by reference, not copied, so trees created by Copy share the
        /// same instance.
        /// </summary>
        private AbioticDamageDto abioticDamageDto;
        public AbioticDamageDto AbioticDamageDto
        {
            get => abioticDamageDto;
            set
            {
                if (Equals(abioticDamageDto, value)) return;
                abioticDamageDto = value;
                OnPropertyChanged();
            }
        }

        private AgeClassDto ageClassDto;
        public AgeClassDto AgeClassDto
        {
            get => ageClassDto;
            set
            {
                if (Equals(ageClassDto, value)) return;
                ageClassDto = value;
                OnPropertyChanged();
            }
        }

        private BarkDto barkDto;
        public BarkDto BarkDto
        {
            get => barkDto;
            set
            {
                if (Equals(barkDto, value)) return;
                barkDto = value;
                OnPropertyChanged();
            }
        }

        private BioticDamageDto bioticDamageDto;
        public BioticDamageDto BioticDamageDto
        {
            get => bioticDamageDto;
            set
            {
                if (Equals(bioticDamageDto, value)) return;
                bioticDamageDto = value;
                OnPropertyChanged();
            }
        }

        private BranchesDto branchesDto;
        public BranchesDto BranchesDto
        {
            get => branchesDto;
            set
            {
                if (Equals(branchesDto, value)) return;
                branchesDto = value;
                OnPropertyChanged();
            }
        }

        private BudQuantityDto budQuantityDto;
        public BudQuantityDto BudQuantityDto
        {
            get => budQuantityDto;
            set
            {
                if (Equals(budQuantityDto, value)) return;
                budQuantityDto = value;
                OnPropertyChanged();
            }
        }

        private CodominantsDescriptionDto codominantsDescriptionDto;
        public CodominantsDescriptionDto CodominantsDescriptionDto
        {
            get => codominantsDescriptionDto;
            set
            {
                if (Equals(codominantsDescriptionDto, value)) return;
                codominantsDescriptionDto = value;
                OnPropertyChanged();
            }
        }

        private CompactionDto compactionDto;
        public CompactionDto CompactionDto
        {
            get => compactionDto;
            set
            {
                if (Equals(compactionDto, value)) return;
                compactionDto = value;
                OnPropertyChanged();
            }
        }

        private CrownLevelDto crownLevelDto;
        public CrownLevelDto CrownLevelDto
        {
            get => crownLevelDto;
            set
            {
                if (Equals(crownLevelDto, value)) return;
                crownLevelDto = value;
                OnPropertyChanged();
            }
        }

        private CrownSectorDto crownSectorDto;
        public CrownSectorDto CrownSectorDto
        {
            get => crownSectorDto;
            set
            {
                if (Equals(crownSectorDto, value)) return;
                crownSectorDto = value;
                OnPropertyChanged();
            }
        }

        private CrownShapeDto crownShapeDto;
        public CrownShapeDto CrownShapeDto
        {
            get => crownShapeDto;
            set
            {
                if (Equals(crownShapeDto, value)) return;
                crownShapeDto = value;
                OnPropertyChanged();
            }
        }

        private DefoliationDto defoliationDto;
        public DefoliationDto DefoliationDto
        {
            get => defoliationDto;
            set
            {
                if (Equals(defoliationDto, value)) return;
                defoliationDto = value;
                OnPropertyChanged();
            }
        }

        private HealthHazardDto healthHazardDto;
        public HealthHazardDto HealthHazardDto
        {
            get => healthHazardDto;
            set
            {
                if (Equals(healthHazardDto, value)) return;
                healthHazardDto = value;
                OnPropertyChanged();
            }
        }

        private HistoricalValueDto historicalValueDto;
        public HistoricalValueDto HistoricalValueDto
        {
            get => historicalValueDto;
            set
            {
                if (Equals(historicalValueDto, value)) return;
                historicalValueDto = value;
                OnPropertyChanged();
            }
        }

        private LocationDto locationDto;
        public LocationDto LocationDto
        {
            get => locationDto;
            set
            {
                if (Equals(locationDto, value)) return;
                locationDto = value;
                OnPropertyChanged();
            }
        }

        private LongevityDto longevityDto;
        public LongevityDto LongevityDto
        {
            get => longevityDto;
            set
            {
                if (Equals(longevityDto, value)) return;
                longevityDto = value;
                OnPropertyChanged();
            }
        }

        private NeighborhoodDto neighborhoodDto;
        public NeighborhoodDto NeighborhoodDto
        {
            get => neighborhoodDto;
            set
            {
                if (Equals(neighborhoodDto, value)) return;
                neighborhoodDto = value;
                OnPropertyChanged();
            }
        }

        private OwnerDto ownerDto;
        public OwnerDto OwnerDto
        {
            get => ownerDto;
            set
            {
                if (Equals(ownerDto, value)) return;
                ownerDto = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises Species before its own name, because Species reads through this entry. Raising
        /// PlantSpeciesDto is also what triggers the constructor's handler, which subscribes to the
        /// new entry's DisplayText.
        /// </summary>
        private PlantSpeciesDto plantSpeciesDto;
        public PlantSpeciesDto PlantSpeciesDto
        {
            get => plantSpeciesDto;
            set
            {
                if (Equals(plantSpeciesDto, value)) return;
                plantSpeciesDto = value;
                OnPropertyChanged(nameof(Species));
                OnPropertyChanged();
            }
        }

        private ProtectionStatusDto protectionStatusDto;
        public ProtectionStatusDto ProtectionStatusDto
        {
            get => protectionStatusDto;
            set
            {
                if (Equals(protectionStatusDto, value)) return;
                protectionStatusDto = value;
                OnPropertyChanged();
            }
        }

        private RootSystemDto rootSystemDto;
        public RootSystemDto RootSystemDto
        {
            get => rootSystemDto;
            set
            {
                if (Equals(rootSystemDto, value)) return;
                rootSystemDto = value;
                OnPropertyChanged();
            }
        }

        private SafetyExpectationDto safetyExpectationDto;
        public SafetyExpectationDto SafetyExpectationDto
        {
            get => safetyExpectationDto;
            set
            {
                if (Equals(safetyExpectationDto, value)) return;
                safetyExpectationDto = value;
                OnPropertyChanged();
            }
        }

        private ShootGrowthDto shootGrowthDto;
        public ShootGrowthDto ShootGrowthDto
        {
            get => shootGrowthDto;
            set
            {
                if (Equals(shootGrowthDto, value)) return;
                shootGrowthDto = value;
                OnPropertyChanged();
            }
        }

        private ShootLengthDto shootLengthDto;
        public ShootLengthDto ShootLengthDto
        {
            get => shootLengthDto;
            set
            {
                if (Equals(shootLengthDto, value)) return;
                shootLengthDto = value;
                OnPropertyChanged();
            }
        }

        private ShootPatternDto shootPatternDto;
        public ShootPatternDto ShootPatternDto
        {
            get => shootPatternDto;
            set
            {
                if (Equals(shootPatternDto, value)) return;
                shootPatternDto = value;
                OnPropertyChanged();
            }
        }

        private StemFluxDto stemFluxDto;
        public StemFluxDto StemFluxDto
        {
            get => stemFluxDto;
            set
            {
                if (Equals(stemFluxDto, value)) return;
                stemFluxDto = value;
                OnPropertyChanged();
            }
        }

        private StemGrowthDto stemGrowthDto;
        public StemGrowthDto StemGrowthDto
        {
            get => stemGrowthDto;
            set
            {
                if (Equals(stemGrowthDto, value)) return;
                stemGrowthDto = value;
                OnPropertyChanged();
            }
        }

        private StemSpreclesDto stemSpreclesDto;
        public StemSpreclesDto StemSpreclesDto
        {
            get => stemSpreclesDto;
            set
            {
                if (Equals(stemSpreclesDto, value)) return;
                stemSpreclesDto = value;
                OnPropertyChanged();
            }
        }

        private SurfaceSealingDto surfaceSealingDto;
        public SurfaceSealingDto SurfaceSealingDto
        {
            get => surfaceSealingDto;
            set
            {
                if (Equals(surfaceSealingDto, value)) return;
                surfaceSealingDto = value;
                OnPropertyChanged();
            }
        }

        private TrafficFrequencyDto trafficFrequencyDto;
        public TrafficFrequencyDto TrafficFrequencyDto
        {
            get => trafficFrequencyDto;
            set
            {
                if (Equals(trafficFrequencyDto, value)) return;
                trafficFrequencyDto = value;
                OnPropertyChanged();
            }
        }

        private TreeAssociateDto treeAssociateDto;
        public TreeAssociateDto TreeAssociateDto
        {
            get => treeAssociateDto;
            set
            {
                if (Equals(treeAssociateDto, value)) return;
                treeAssociateDto = value;
                OnPropertyChanged();
            }
        }

        private TreeSiteDto treeSiteDto;
        public TreeSiteDto TreeSiteDto
        {
            get => treeSiteDto;
            set
            {
                if (Equals(treeSiteDto, value)) return;
                treeSiteDto = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as an empty list, so the mapping code can add to it and enumerate it without a
        /// null check. List&lt;T&gt; reports no changes, so adding or removing pathogen entries
        /// raises nothing; only replacing the whole list notifies.
        /// </summary>
        private List<TreePathogenDto> treePathogenDtos = new List<TreePathogenDto>();
        public List<TreePathogenDto> TreePathogenDtos
        {
            get => treePathogenDtos;
            set
            {
                // List<T> does not override Equals, so this is a reference comparison: assigning
                // the list already held does nothing, while assigning an equal-looking new list
                // still notifies.
                if (Equals(TreePathogenDtos, value)) return;
                treePathogenDtos = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Load step for plain values: it hands the stored Tree and this object to the MapTo
        /// extension. Lookup selections and pathogen entries are set only in MapLookuptables and
        /// MapRelations.
        /// </summary>
        public override void MapFromModelObject()
        {
            TreeModelObject.MapTo(this);
        }

        /// <summary>
        /// Save step for values and lookup choices. The base runs first, then MapTo writes into the
        /// model, and only after that are the foreign-key Guids assigned, so these assignments
        /// override anything MapTo put into the same properties. Pathogens are not touched here.
        /// </summary>
        public override void MapToModelObject()
        {
            base.MapToModelObject();

            this.MapTo(TreeModelObject);

            // Each null selection writes a null Guid and so clears the stored choice; for example,
            // choosing no bark sets BarkGuid to null. The list includes inherited entries such as
            // AmenityValueDto and HabitatDto. A lookup property needs a line both here and in
            // MapLookuptables, or it will not survive a save and reload.
            TreeModelObject.AbioticDamageGuid = AbioticDamageDto?.Guid;
            TreeModelObject.AgeClassGuid = AgeClassDto?.Guid;
            TreeModelObject.AmenityValueGuid = AmenityValueDto?.Guid;
            TreeModelObject.BarkGuid = BarkDto?.Guid;
            TreeModelObject.BioticDamageGuid = BioticDamageDto?.Guid;
            TreeModelObject.BranchesGuid = BranchesDto?.Guid;
            TreeModelObject.BudQuantityGuid = BudQuantityDto?.Guid;
            TreeModelObject.CodominantsDescriptionGuid = CodominantsDescriptionDto?.Guid;
            TreeModelObject.CompactionGuid = CompactionDto?.Guid;
            TreeModelObject.CrownLevelGuid = CrownLevelDto?.Guid;
            TreeModelObject.CrownSectorGuid = CrownSectorDto?.Guid;
            TreeModelObject.CrownShapeGuid = CrownShapeDto?.Guid;
            TreeModelObject.DefoliationGuid = DefoliationDto?.Guid;
            TreeModelObject.HabitatGuid = HabitatDto?.Guid;
            TreeModelObject.HabitatValueGuid = HabitatValueDto?.Guid;
            TreeModelObject.HealthHazardGuid = HealthHazardDto?.Guid;
            TreeModelObject.HistoricalValueGuid = HistoricalValueDto?.Guid;
            TreeModelObject.InspectionCycleGuid = InspectionCycleDto?.Guid;
            TreeModelObject.LocationGuid = LocationDto?.Guid;
            TreeModelObject.LongevityGuid = LongevityDto?.Guid;
            TreeModelObject.NeighborhoodGuid = NeighborhoodDto?.Guid;
            TreeModelObject.OwnerGuid = OwnerDto?.Guid;
            TreeModelObject.PlantSpeciesGuid = PlantSpeciesDto?.Guid;
            TreeModelObject.ProtectionStatusGuid = ProtectionStatusDto?.Guid;
            TreeModelObject.RootSystemGuid = RootSystemDto?.Guid;
            TreeModelObject.SafetyExpectationGuid = SafetyExpectationDto?.Guid;
            TreeModelObject.ShootGrowthGuid = ShootGrowthDto?.Guid;
            TreeModelObject.ShootLengthGuid = ShootLengthDto?.Guid;
            TreeModelObject.ShootPatternGuid = ShootPatternDto?.Guid;
            TreeModelObject.StemFluxGuid = StemFluxDto?.Guid;
            TreeModelObject.StemGrowthGuid = StemGrowthDto?.Guid;
            TreeModelObject.StemSpreclesGuid = StemSpreclesDto?.Guid;
            TreeModelObject.SurfaceSealingGuid = SurfaceSealingDto?.Guid;
            TreeModelObject.TrafficFrequencyGuid = TrafficFrequencyDto?.Guid;
            TreeModelObject.TreeAssociateGuid = TreeAssociateDto?.Guid;
            TreeModelObject.TreeSiteGuid = TreeSiteDto?.Guid;
        }

        /// <summary>
        /// Reconciles the stored pathogen records with TreePathogenDtos by Guid, after the base has
        /// done its part. Example: with stored A and B and edited entries B and C, A has no match
        /// and is handed to the repository for deletion with state REMOVE. B is updated from its
        /// entry and struck from the working list. C is left over and becomes a new TreePathogen on
        /// this tree.
        /// </summary>
        public override void MapToModelObject(IRepository repository)
        {
            base.MapToModelObject(repository);

            // Works on a copy, so striking matched entries leaves the bound TreePathogenDtos list
            // intact.
            var pathogenDtos = TreePathogenDtos.ToList();

            // Iterates a snapshot of the stored records, so the loop is not disturbed if deleting
            // changes the TreePathogens collection.
            foreach (var model in TreeModelObject.TreePathogens.ToList())
            {
                // If two entries share a Guid, only the first one matches. The second stays in the
                // working list and is saved in the next loop as an extra record.
                var dto = pathogenDtos.Where(x => x.Guid == model.Guid).FirstOrDefault();
                if (dto is null)
                {
                    repository.Delete(model, Data.Models.Base.RecordStates.Deleted);
                }
                else
                {
                    dto.MapToModelObject(model);
                    // Removing the matched entry is what stops it from also being treated as new
                    // in the loop below.
                    pathogenDtos.Remove(dto);
                }
            }

            foreach (var dto in pathogenDtos)
            {
                // Each new record gets this tree's Guid as its owning item before the entry's
                // values are mapped onto it. The record is then added to the model's collection.
                TreePathogen treePathogen = new TreePathogen() { InventoryItemGuid = this.Guid };
                dto.MapToModelObject(treePathogen);
                TreeModelObject.TreePathogens.Add(treePathogen);
            }
        }

        /// <summary>
        /// Builds a new tree in the same project and level, with a fresh Guid, the given number and
        /// tag, and the current inspector as both inspector and first inspector. Only species,
        /// height, stem height, first stem diameter, CrownDiam, crown base, age class, longevity,
        /// compaction, surface sealing, tree site, inspection cycle and total result carry over.
        /// Coordinates, ratings, the other lookups and pathogens start empty, and the copied lookup
        /// entries are shared by reference.
        /// </summary>
        public override InventoryItemDto Copy(int number, string tag)
        {
            // Object initializers run after the constructor, so assigning PlantSpeciesDto here
            // already fires the species DisplayText subscription on the copy. The new Tree()
            // passed in gives the copy its own model instance instead of sharing this one's.
            var copy = new TreeDto(new Tree())
            {
                Guid = Guid.NewGuid(),
                ProjectGuid = this.ProjectGuid,
                LevelGuid = this.LevelGuid,
                Number = number,
                Tag = tag,
                Inspector = Program.Settings.Inspector,
                FirstInspector = Program.Settings.Inspector,

                PlantSpeciesDto = PlantSpeciesDto,
                Height = Height,
                StemHeight = StemHeight,
                StemDiam1 = StemDiam1,
                CrownDiam = CrownDiam,
                AgeClassDto = AgeClassDto,
                LongevityDto = LongevityDto,
                CompactionDto = CompactionDto,
                SurfaceSealingDto = SurfaceSealingDto,
                TreeSiteDto = TreeSiteDto,
                InspectionCycleDto = InspectionCycleDto,
                TotalResult = TotalResult,
                CrownBase = CrownBase
            };

            // One timestamp is taken and used for both dates, so the copy's first and latest
            // inspection dates are identical. DateTime.Now is local time.
            DateTime? now = DateTime.Now;
            copy.FirstInspectionDate = now;
            copy.InspectionDate = now;
            return copy;
        }

        /// <summary>
        /// Reverse of the Guid block in MapToModelObject. Each stored Guid is resolved to the
        /// project's entry through GetLookuptableValue, and an absent Guid gives null. Every
        /// assignment goes through its setter, so each changed selection raises PropertyChanged,
        /// and PlantSpeciesDto also triggers the DisplayText subscription.
        /// </summary>
        private protected override void MapLookuptables(ProjectDto project)
        {
            AbioticDamageDto =  TreeModelObject.AbioticDamageGuid.HasValue ? project.GetLookuptableValue<AbioticDamageDto>( TreeModelObject.AbioticDamageGuid.Value) : null;
            AgeClassDto =  TreeModelObject.AgeClassGuid.HasValue ? project.GetLookuptableValue<AgeClassDto>( TreeModelObject.AgeClassGuid.Value) : null;
            AmenityValueDto =  TreeModelObject.AmenityValueGuid.HasValue ? project.GetLookuptableValue<AmenityValueDto>( TreeModelObject.AmenityValueGuid.Value) : null;
            BarkDto =  TreeModelObject.BarkGuid.HasValue ? project.GetLookuptableValue<BarkDto>( TreeModelObject.BarkGuid.Value) : null;
            BioticDamageDto =  TreeModelObject.BioticDamageGuid.HasValue ? project.GetLookuptableValue<BioticDamageDto>( TreeModelObject.BioticDamageGuid.Value) : null;
            BranchesDto =  TreeModelObject.BranchesGuid.HasValue ? project.GetLookuptableValue<BranchesDto>( TreeModelObject.BranchesGuid.Value) : null;
            BudQuantityDto =  TreeModelObject.BudQuantityGuid.HasValue ? project.GetLookuptableValue<BudQuantityDto>( TreeModelObject.BudQuantityGuid.Value) : null;
            CodominantsDescriptionDto =  TreeModelObject.CodominantsDescriptionGuid.HasValue ? project.GetLookuptableValue<CodominantsDescriptionDto>( TreeModelObject.CodominantsDescriptionGuid.Value) : null;
            CompactionDto =  TreeModelObject.CompactionGuid.HasValue ? project.GetLookuptableValue<CompactionDto>( TreeModelObject.CompactionGuid.Value) : null;
            CrownLevelDto =  TreeModelObject.CrownLevelGuid.HasValue ? project.GetLookuptableValue<CrownLevelDto>( TreeModelObject.CrownLevelGuid.Value) : null;
            CrownSectorDto =  TreeModelObject.CrownSectorGuid.HasValue ? project.GetLookuptableValue<CrownSectorDto>( TreeModelObject.CrownSectorGuid.Value) : null;
            CrownShapeDto =  TreeModelObject.CrownShapeGuid.HasValue ? project.GetLookuptableValue<CrownShapeDto>( TreeModelObject.CrownShapeGuid.Value) : null;
            DefoliationDto =  TreeModelObject.DefoliationGuid.HasValue ? project.GetLookuptableValue<DefoliationDto>( TreeModelObject.DefoliationGuid.Value) : null;
            HabitatDto =  TreeModelObject.HabitatGuid.HasValue ? project.GetLookuptableValue<HabitatDto>( TreeModelObject.HabitatGuid.Value) : null;
            HabitatValueDto =  TreeModelObject.HabitatValueGuid.HasValue ? project.GetLookuptableValue<HabitatValueDto>( TreeModelObject.HabitatValueGuid.Value) : null;
            HealthHazardDto =  TreeModelObject.HealthHazardGuid.HasValue ? project.GetLookuptableValue<HealthHazardDto>( TreeModelObject.HealthHazardGuid.Value) : null;
            HistoricalValueDto =  TreeModelObject.HistoricalValueGuid.HasValue ? project.GetLookuptableValue<HistoricalValueDto>( TreeModelObject.HistoricalValueGuid.Value) : null;
            InspectionCycleDto =  TreeModelObject.InspectionCycleGuid.HasValue ? project.GetLookuptableValue<InspectionCycleDto>( TreeModelObject.InspectionCycleGuid.Value) : null;
            LocationDto =  TreeModelObject.LocationGuid.HasValue ? project.GetLookuptableValue<LocationDto>( TreeModelObject.LocationGuid.Value) : null;
            LongevityDto =  TreeModelObject.LongevityGuid.HasValue ? project.GetLookuptableValue<LongevityDto>( TreeModelObject.LongevityGuid.Value) : null;
            NeighborhoodDto =  TreeModelObject.NeighborhoodGuid.HasValue ? project.GetLookuptableValue<NeighborhoodDto>( TreeModelObject.NeighborhoodGuid.Value) : null;
            OwnerDto =  TreeModelObject.OwnerGuid.HasValue ? project.GetLookuptableValue<OwnerDto>( TreeModelObject.OwnerGuid.Value) : null;
            PlantSpeciesDto =  TreeModelObject.PlantSpeciesGuid.HasValue ? project.GetLookuptableValue<PlantSpeciesDto>( TreeModelObject.PlantSpeciesGuid.Value) : null;
            ProtectionStatusDto =  TreeModelObject.ProtectionStatusGuid.HasValue ? project.GetLookuptableValue<ProtectionStatusDto>( TreeModelObject.ProtectionStatusGuid.Value) : null;
            RootSystemDto =  TreeModelObject.RootSystemGuid.HasValue ? project.GetLookuptableValue<RootSystemDto>( TreeModelObject.RootSystemGuid.Value) : null;
            SafetyExpectationDto =  TreeModelObject.SafetyExpectationGuid.HasValue ? project.GetLookuptableValue<SafetyExpectationDto>( TreeModelObject.SafetyExpectationGuid.Value) : null;
            ShootGrowthDto =  TreeModelObject.ShootGrowthGuid.HasValue ? project.GetLookuptableValue<ShootGrowthDto>( TreeModelObject.ShootGrowthGuid.Value) : null;
            ShootLengthDto =  TreeModelObject.ShootLengthGuid.HasValue ? project.GetLookuptableValue<ShootLengthDto>( TreeModelObject.ShootLengthGuid.Value) : null;
            ShootPatternDto =  TreeModelObject.ShootPatternGuid.HasValue ? project.GetLookuptableValue<ShootPatternDto>( TreeModelObject.ShootPatternGuid.Value) : null;
            StemFluxDto =  TreeModelObject.StemFluxGuid.HasValue ? project.GetLookuptableValue<StemFluxDto>( TreeModelObject.StemFluxGuid.Value) : null;
            StemGrowthDto =  TreeModelObject.StemGrowthGuid.HasValue ? project.GetLookuptableValue<StemGrowthDto>( TreeModelObject.StemGrowthGuid.Value) : null;
            StemSpreclesDto =  TreeModelObject.StemSpreclesGuid.HasValue ? project.GetLookuptableValue<StemSpreclesDto>( TreeModelObject.StemSpreclesGuid.Value) : null;
            SurfaceSealingDto =  TreeModelObject.SurfaceSealingGuid.HasValue ? project.GetLookuptableValue<SurfaceSealingDto>( TreeModelObject.SurfaceSealingGuid.Value) : null;
            TrafficFrequencyDto =  TreeModelObject.TrafficFrequencyGuid.HasValue ? project.GetLookuptableValue<TrafficFrequencyDto>( TreeModelObject.TrafficFrequencyGuid.Value) : null;
            TreeAssociateDto =  TreeModelObject.TreeAssociateGuid.HasValue ? project.GetLookuptableValue<TreeAssociateDto>( TreeModelObject.TreeAssociateGuid.Value) : null;
            TreeSiteDto =  TreeModelObject.TreeSiteGuid.HasValue ? project.GetLookuptableValue<TreeSiteDto>( TreeModelObject.TreeSiteGuid.Value) : null;
        }

        /// <summary>
        /// Base relations are mapped first. Then one TreePathogenDto is built for each stored
        /// pathogen, with the project passed along. The entries are appended to the current list
        /// rather than replacing it, and the appends raise no change notification.
        /// </summary>
        private protected override void MapRelations(ProjectDto project)
        {
            base.MapRelations(project);

            foreach (var model in TreeModelObject.TreePathogens)
            {
                TreePathogenDtos.Add(new TreePathogenDto(model, project));
            }
        }

        /// <summary>
        /// Handler registered by the constructor. It forwards only a DisplayText change of the
        /// species entry as a change of Species, because that property is read through the entry.
        /// It ignores the sender, so any entry it is attached to can trigger the refresh.
        /// </summary>
        private void PlantSpeciesDto_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PlantSpeciesDto.DisplayText))
                OnPropertyChanged(nameof(TreeDto.Species));
        }
    }
}
