/*
 * Holds one surveyed tree as an inventory record: its species and about thirty further optional
 * classifications, GPS position, stem and crown sizes, per-zone damage scores, and the pathogens
 * found on it. Each classification is a nullable Guid key paired with a virtual navigation
 * property. The nested Configuration ties every pair together as an optional many-to-one link and
 * ties pathogen rows back to the tree through their InventoryItemGuid. Type, EntityType and
 * InventoryItemGuid are computed and never stored.
 */
using iSiMAN5.Data.Models.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models
{
    public class Tree : InventoryItem, IInventoryItemHistoryMember, IInventoryItemSingle
    {
        /// <summary>
        /// Runs the base constructor first, then gives TreePathogens an empty set so pathogens can
        /// be added to a new tree without a null check.
        /// </summary>
        public Tree() : base()
        {
            TreePathogens = new HashSet<TreePathogen>();
        }

        /// <summary>
        /// Because this is an override, it returns Tree even when the object is held as an
        /// InventoryItem; NotMapped keeps it out of the table.
        /// </summary>
        [NotMapped]
        public override InventoryItemTypes Type
        {
            get { return InventoryItemTypes.Tree; }
        }
        /// <summary>
        /// The new keyword hides the inherited EntityType rather than overriding it, so code
        /// holding the tree as an InventoryItem reads the base member, not this constant.
        /// </summary>
        [NotMapped]
        public new EntityType EntityType { get { return iSiMAN5.Data.Models.EntityType.Tree; } }

        /// <summary>
        /// Hidden the same way as EntityType: only a Tree-typed reference sees this, and it always
        /// equals the inherited Guid.
        /// </summary>
        [NotMapped]
        public new Guid InventoryItemGuid { get { return Guid; } }

        /// <summary>
        /// Key of the species lookup row; null means no species is linked, and PlantSpecies then
        /// stays null.
        /// </summary>
        [Column("PlantSpeciesGuid")]
        public Guid? PlantSpeciesGuid { get; set; }

        /// <summary>
        /// This key and the other Guid? keys below carry no Column attribute, so Entity Framework
        /// names each column after its property by convention; Configuration pairs each key with
        /// its navigation property.
        /// </summary>
        public Guid? AgeClassGuid { get; set; }

        public Guid? LongevityGuid { get; set; }

        public Guid? CodominantsDescriptionGuid { get; set; }

        public Guid? CompactionGuid { get; set; }

        public Guid? SurfaceSealingGuid { get; set; }

        public Guid? TreeSiteGuid { get; set; }

        [Column("SafetyExpectationGuid")]
        public Guid? SafetyExpectationGuid { get; set; }

        [Column("LocationGuid")]
        public Guid? LocationGuid { get; set; }

        public Guid? TrafficFrequencyGuid { get; set; }

        public Guid? HistoricalValueGuid { get; set; }

        public Guid? ProtectionStatusGuid { get; set; }

        public Guid? OwnerGuid { get; set; }

        public Guid? NeighborhoodGuid { get; set; }

        public Guid? HealthHazardGuid { get; set; }

        public Guid? ShootLengthGuid { get; set; }

        public Guid? ShootGrowthGuid { get; set; }

        public Guid? StemGrowthGuid { get; set; }

        public Guid? ShootPatternGuid { get; set; }

        public Guid? BudQuantityGuid { get; set; }

        public Guid? CrownSectorGuid { get; set; }

        public Guid? CrownLevelGuid { get; set; }

        public Guid? StemFluxGuid { get; set; }

        public Guid? StemSpreclesGuid { get; set; }

        public Guid? DefoliationGuid { get; set; }

        public Guid? BarkGuid { get; set; }

        public Guid? BranchesGuid { get; set; }

        public Guid? CrownShapeGuid { get; set; }

        public Guid? RootSystemGuid { get; set; }

        public Guid? BioticDamageGuid { get; set; }

        public Guid? AbioticDamageGuid { get; set; }

        public Guid? TreeAssociateGuid { get; set; }

        /// <summary>
        /// Position is stored as decimal columns; this class puts no bounds on the values, so any
        /// range check has to happen before assignment.
        /// </summary>
        [Column("GpsLatitude")]
        public decimal? GpsLatitude { get; set; }

        [Column("GpsLongitude")]
        public decimal? GpsLongitude { get; set; }

        [Column("GpsHeight")]
        public decimal? GpsHeight { get; set; }

        public decimal? StemHeight { get; set; }

        /// <summary>
        /// CrownDiam sits beside four numbered crown diameters; none is derived from the others
        /// here, so each is set and stored on its own.
        /// </summary>
        public decimal? CrownDiam { get; set; }

        public decimal? CrownDiam1 { get; set; }

        public decimal? CrownDiam2 { get; set; }

        public decimal? CrownDiam3 { get; set; }

        public decimal? CrownDiam4 { get; set; }

        /// <summary>
        /// Three independent stem diameters; null leaves the column NULL rather than zero.
        /// </summary>
        public decimal? StemDiam1 { get; set; }

        public decimal? StemDiam2 { get; set; }

        public decimal? StemDiam3 { get; set; }

        /// <summary>
        /// Scores such as Vitality are nullable ints, so an unset score is stored as NULL, which is
        /// distinct from a score of 0; no scale is enforced in this class.
        /// </summary>
        public int? Vitality { get; set; }

        public int? Deadwood { get; set; }

        public int? Codominants { get; set; }

        public int? DamageDegree { get; set; }

        public bool? Cabling { get; set; }

        public bool? PublicSafety { get; set; }

        public int? StemCount { get; set; }

        public decimal? BarkThickness { get; set; }

        public decimal? CrownBase { get; set; }

        /// <summary>
        /// Five damage kinds are recorded for each of four zones (crown, crown base, stem and
        /// root), giving twenty separate int columns that follow one naming pattern.
        /// </summary>
        public int? CrownWounds { get; set; }

        public int? CrownBarkDamage { get; set; }

        public int? CrownDecay { get; set; }

        public int? CrownCracks { get; set; }

        public int? CrownGrowthDeficits { get; set; }

        public int? CrownbaseWounds { get; set; }

        public int? CrownbaseBarkDamage { get; set; }

        public int? CrownbaseDecay { get; set; }

        public int? CrownbaseCracks { get; set; }

        public int? CrownbaseGrowthDeficits { get; set; }

        public int? StemWounds { get; set; }

        public int? StemBarkDamage { get; set; }

        public int? StemDecay { get; set; }

        public int? StemCracks { get; set; }

        public int? StemGrowthDeficits { get; set; }

        public int? RootWounds { get; set; }

        public int? RootBarkDamage { get; set; }

        public int? RootDecay { get; set; }

        public int? RootCracks { get; set; }

        public int? RootGrowthDeficits { get; set; }

        public int? ReducedStability { get; set; }

        /// <summary>
        /// Nullable bools have three states: true, false, and null, which is stored as NULL.
        /// </summary>
        public bool? DamageFoliage { get; set; }

        public bool? DamageTwigs { get; set; }

        public bool? DamageBranches { get; set; }

        public bool? DamageScaffolds { get; set; }

        public bool? SecondaryCrownGrowth { get; set; }

        /// <summary>
        /// Mapped to a BrinonorId column in the same way as in TreeGroup; nothing here links it to
        /// another entity.
        /// </summary>
        [Column("BrinonorId")]
        public int? BrinonorId { get; set; }
        /// <summary>
        /// Navigation properties are virtual so Entity Framework can override them in proxy
        /// classes; each is resolved through its matching Guid key, for example AbioticDamage
        /// through AbioticDamageGuid.
        /// </summary>
        public virtual AbioticDamage AbioticDamage { get; set; }

        public virtual AgeClass AgeClass { get; set; }

        public virtual Bark Bark { get; set; }

        public virtual BioticDamage BioticDamage { get; set; }

        public virtual Branches Branches { get; set; }

        public virtual BudQuantity BudQuantity { get; set; }

        public virtual CodominantsDescription CodominantsDescription { get; set; }

        public virtual Compaction Compaction { get; set; }

        public virtual CrownLevel CrownLevel { get; set; }

        public virtual CrownSector CrownSector { get; set; }

        public virtual CrownShape CrownShape { get; set; }

        public virtual Defoliation Defoliation { get; set; }

        public virtual HealthHazard HealthHazard { get; set; }

        public virtual HistoricalValue HistoricalValue { get; set; }

        public virtual Location Location { get; set; }

        public virtual Longevity Longevity { get; set; }

        public virtual Neighborhood Neighborhood { get; set; }

        public virtual Owner Owner { get; set; }

        public virtual PlantSpecies PlantSpecies { get; set; }

        public virtual ProtectionStatus ProtectionStatus { get; set; }

        public virtual RootSystem RootSystem { get; set; }

        public virtual SafetyExpectation SafetyExpectation { get; set; }

        public virtual ShootGrowth ShootGrowth { get; set; }

        public virtual ShootLength ShootLength { get; set; }

        public virtual ShootPattern ShootPattern { get; set; }

        public virtual StemFlux StemFlux { get; set; }

        public virtual StemGrowth StemGrowth { get; set; }

        public virtual StemSprecles StemSprecles { get; set; }

        public virtual SurfaceSealing SurfaceSealing { get; set; }

        public virtual TrafficFrequency TrafficFrequency { get; set; }

        public virtual TreeAssociate TreeAssociate { get; set; }

        public virtual TreeSite TreeSite { get; set; }

        /// <summary>
        /// Pathogen rows whose InventoryItemGuid points to this tree.
        /// </summary>
        public virtual ICollection<TreePathogen> TreePathogens { get; set; }

        /// <summary>
        /// Internal, and it takes effect only once it is added to the model builder's
        /// configurations; it states every relation of Tree explicitly.
        /// </summary>
        internal class Configuration : EntityTypeConfiguration<Tree>
        {
            /// <summary>
            /// Each pathogen row must have a tree and is keyed by InventoryItemGuid; with cascade
            /// off, deleting a tree does not delete its pathogen rows in the database, so they must
            /// go first.
            /// </summary>
            public Configuration()
            {
                //nicht auskommentieren!
                HasMany(e => e.TreePathogens)
                .WithRequired(e => e.Tree)
                .HasForeignKey(e => e.InventoryItemGuid)
                .WillCascadeOnDelete(false);

                // Every lookup below follows one pattern. HasOptional allows a null key.
                // WithMany() with no argument means the lookup class needs no collection of trees.
                // HasForeignKey tells EF to use the existing Guid? property as the key.
                HasOptional(e => e.AbioticDamage)
                    .WithMany()
                    .HasForeignKey(e => e.AbioticDamageGuid);

                HasOptional(e => e.AgeClass)
                    .WithMany()
                    .HasForeignKey(e => e.AgeClassGuid);

                HasOptional(e => e.Bark)
                    .WithMany()
                    .HasForeignKey(e => e.BarkGuid);

                HasOptional(e => e.BioticDamage)
                    .WithMany()
                    .HasForeignKey(e => e.BioticDamageGuid);

                HasOptional(e => e.Branches)
                    .WithMany()
                    .HasForeignKey(e => e.BranchesGuid);

                HasOptional(e => e.BudQuantity)
                    .WithMany()
                    .HasForeignKey(e => e.BudQuantityGuid);

                HasOptional(e => e.CodominantsDescription)
                    .WithMany()
                    .HasForeignKey(e => e.CodominantsDescriptionGuid);

                HasOptional(e => e.Compaction)
                    .WithMany()
                    .HasForeignKey(e => e.CompactionGuid);

                HasOptional(e => e.CrownLevel)
                    .WithMany()
                    .HasForeignKey(e => e.CrownLevelGuid);

                HasOptional(e => e.CrownSector)
                    .WithMany()
                    .HasForeignKey(e => e.CrownSectorGuid);

                HasOptional(e => e.CrownShape)
                    .WithMany()
                    .HasForeignKey(e => e.CrownShapeGuid);

                HasOptional(e => e.Defoliation)
                    .WithMany()
                    .HasForeignKey(e => e.DefoliationGuid);

                HasOptional(e => e.HealthHazard)
                    .WithMany()
                    .HasForeignKey(e => e.HealthHazardGuid);

                HasOptional(e => e.HistoricalValue)
                    .WithMany()
                    .HasForeignKey(e => e.HistoricalValueGuid);

                // Location and SafetyExpectation use the same lookup types as TreeGroup; because
                // both mappings use WithMany(), one lookup row can serve many trees and many
                // groups.
                HasOptional(e => e.Location)
                    .WithMany()
                    .HasForeignKey(e => e.LocationGuid);

                HasOptional(e => e.Longevity)
                    .WithMany()
                    .HasForeignKey(e => e.LongevityGuid);

                HasOptional(e => e.Neighborhood)
                    .WithMany()
                    .HasForeignKey(e => e.NeighborhoodGuid);

                HasOptional(e => e.Owner)
                    .WithMany()
                    .HasForeignKey(e => e.OwnerGuid);

                // Setting PlantSpeciesGuid to the key of an existing species row and saving links
                // the two, and PlantSpecies then loads that row; null leaves the tree without a
                // species.
                HasOptional(e => e.PlantSpecies)
                    .WithMany()
                    .HasForeignKey(e => e.PlantSpeciesGuid);

                HasOptional(e => e.ProtectionStatus)
                    .WithMany()
                    .HasForeignKey(e => e.ProtectionStatusGuid);

                HasOptional(e => e.RootSystem)
                    .WithMany()
                    .HasForeignKey(e => e.RootSystemGuid);

                HasOptional(e => e.SafetyExpectation)
                    .WithMany()
                    .HasForeignKey(e => e.SafetyExpectationGuid);

                HasOptional(e => e.ShootGrowth)
                    .WithMany()
                    .HasForeignKey(e => e.ShootGrowthGuid);

                HasOptional(e => e.ShootLength)
                    .WithMany()
                    .HasForeignKey(e => e.ShootLengthGuid);

                HasOptional(e => e.ShootPattern)
                    .WithMany()
                    .HasForeignKey(e => e.ShootPatternGuid);

                HasOptional(e => e.StemFlux)
                    .WithMany()
                    .HasForeignKey(e => e.StemFluxGuid);

                HasOptional(e => e.StemGrowth)
                    .WithMany()
                    .HasForeignKey(e => e.StemGrowthGuid);

                HasOptional(e => e.StemSprecles)
                    .WithMany()
                    .HasForeignKey(e => e.StemSpreclesGuid);

                HasOptional(e => e.SurfaceSealing)
                    .WithMany()
                    .HasForeignKey(e => e.SurfaceSealingGuid);

                HasOptional(e => e.TrafficFrequency)
                    .WithMany()
                    .HasForeignKey(e => e.TrafficFrequencyGuid);

                HasOptional(e => e.TreeAssociate)
                    .WithMany()
                    .HasForeignKey(e => e.TreeAssociateGuid);

                // Last of the lookup links; a new lookup needs a Guid? property, a virtual
                // navigation property and one more block like this one.
                HasOptional(e => e.TreeSite)
                    .WithMany()
                    .HasForeignKey(e => e.TreeSiteGuid);
            }
        }
    }
}
