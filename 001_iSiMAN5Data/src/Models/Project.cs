/*
 * Holds one inventory project, stored in D_Project, as the root of its data: a single
 * ProjectSettings record, the inventory items, work orders and attachments, and a long list of
 * per-project lookup collections. The constructor fills every collection with an empty set, so a
 * new project can be enumerated or added to at once. The nested configuration maps ProjectSettings
 * as a one-to-one dependent and ties the three child collections to required ProjectGuid keys with
 * cascade off, so the database never removes those rows together with the project; they must be
 * gone before the project row is deleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity.ModelConfiguration;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Lookuptables;
using System.ComponentModel.DataAnnotations.Schema;

namespace iSiMAN5.Data.Models
{
    [Table("D_Project")]
    public class Project : TrackedEntity
    {
        /// <summary>
        /// Only the collections are set here; ProjectSettings stays null, and since the
        /// configuration marks it required on both ends, a new project needs a settings object
        /// assigned before Entity Framework will save it. Entity Framework also runs this
        /// constructor when it loads a project.
        /// </summary>
        public Project()
        {
            // These three sets are the configured children; Entity Framework fills in ProjectGuid
            // on an item that is added here and then saved.
            InventoryItems = new HashSet<InventoryItem>();
            WorkOrders = new HashSet<WorkOrder>();
            Attachments = new HashSet<ProjectAttachment>();

            // The lookup sets from here on are not named in the configuration below, so their
            // mapping to Project, including the foreign key and delete behaviour, comes from
            // Entity Framework conventions or from the lookup types; they start empty on a new
            // project.
            AbioticDamage = new HashSet<AbioticDamage>();
            Access = new HashSet<Access>();
            AgeClass = new HashSet<AgeClass>();
            AmenityValue = new HashSet<AmenityValue>();
            Bark = new HashSet<Bark>();
            BioticDamage = new HashSet<BioticDamage>();
            Branches = new HashSet<Branches>();
            BudQuantity = new HashSet<BudQuantity>();
            Codominants = new HashSet<Codominants>();
            CodominantsDescription = new HashSet<CodominantsDescription>();
            Compaction = new HashSet<Compaction>();
            Contractor = new HashSet<Contractor>();
            CrownLevel = new HashSet<CrownLevel>();
            CrownSector = new HashSet<CrownSector>();
            CrownShape = new HashSet<CrownShape>();
            DamageDegree = new HashSet<DamageDegree>();
            Deadwood = new HashSet<Deadwood>();
            Defoliation = new HashSet<Defoliation>();
            EcoValue = new HashSet<EcoValue>();
            Execution = new HashSet<Execution>();
            GroupType = new HashSet<GroupType>();
            Habitat = new HashSet<Habitat>();
            HabitatValue = new HashSet<HabitatValue>();
            HealthHazard = new HashSet<HealthHazard>();
            HistoricalValue = new HashSet<HistoricalValue>();
            InspectionCycle = new HashSet<InspectionCycle>();
            Location = new HashSet<Location>();
            Longevity = new HashSet<Longevity>();
            Neighborhood = new HashSet<Neighborhood>();
            Owner = new HashSet<Owner>();
            Pathogen = new HashSet<Pathogen>();
            PathogenDirection = new HashSet<PathogenDirection>();
            PathogenImpact = new HashSet<PathogenImpact>();
            PathogenLocation = new HashSet<PathogenLocation>();
            PathogenType = new HashSet<PathogenType>();
            PlantSpecies = new HashSet<PlantSpecies>();
            Priority = new HashSet<Priority>();
            ProtectionStatus = new HashSet<ProtectionStatus>();
            ReducedStability = new HashSet<ReducedStability>();
            RootSystem = new HashSet<RootSystem>();
            SafetyExpectation = new HashSet<SafetyExpectation>();
            ShootGrowth = new HashSet<ShootGrowth>();
            ShootLength = new HashSet<ShootLength>();
            ShootPattern = new HashSet<ShootPattern>();
            ShrubDamage = new HashSet<ShrubDamage>();
            ShrubHeightClass = new HashSet<ShrubHeightClass>();
            ShrubType = new HashSet<ShrubType>();
            StemFlux = new HashSet<StemFlux>();
            StemGrowth = new HashSet<StemGrowth>();
            StemSprecles = new HashSet<StemSprecles>();
            SurfaceSealing = new HashSet<SurfaceSealing>();
            Technology = new HashSet<Technology>();
            ToolAdvice = new HashSet<ToolAdvice>();
            TotalResult = new HashSet<TotalResult>();
            TrafficFrequency = new HashSet<TrafficFrequency>();
            TreeAssociate = new HashSet<TreeAssociate>();
            TreeSite = new HashSet<TreeSite>();
            Vigor = new HashSet<Vigor>();
            Vitality = new HashSet<Vitality>();
            WorkLimitations = new HashSet<WorkLimitations>();
            Worker = new HashSet<Worker>();
        }

        /// <summary>
        /// Required, so saving a project with a null or empty Name fails validation.
        /// </summary>
        [Required]
        public string Name { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Defaults to the local time of construction, not UTC; a loaded project gets this value
        /// first and then the stored one, so only new projects keep it.
        /// </summary>
        public DateTime CreatedDate { get; set; } = DateTime.Now;
        /// <summary>
        /// Null means no open has been recorded; nothing in this class sets it.
        /// </summary>
        public DateTime? LastOpenedDate { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable, so an unknown elevation is stored as null rather than zero.
        /// </summary>
        public int? Elevation { get; set; }
        public string Comments { get; set; }
        public string TableComments { get; set; }
        public string State { get; set; }
        public string County { get; set; }

        // Brinonor Tracking
        public int? BrinonorId { get; set; }


        // parent and children
        public virtual ProjectSettings ProjectSettings { get; set; }
        /// <summary>
        /// Declared virtual so Entity Framework can lazy-load the collection on first access when
        /// lazy loading and proxies are enabled.
        /// </summary>
        public virtual ICollection<InventoryItem> InventoryItems { get; set; }
        public virtual ICollection<WorkOrder> WorkOrders { get; set; }
        public virtual ICollection<ProjectAttachment> Attachments { get; set; }

        public virtual ICollection<AbioticDamage> AbioticDamage { get; set; }
        public virtual ICollection<Access> Access { get; set; }
        public virtual ICollection<AgeClass> AgeClass { get; set; }
        public virtual ICollection<AmenityValue> AmenityValue { get; set; }
        public virtual ICollection<Bark> Bark { get; set; }
        public virtual ICollection<BioticDamage> BioticDamage { get; set; }
        public virtual ICollection<Branches> Branches { get; set; }
        public virtual ICollection<BudQuantity> BudQuantity { get; set; }
        public virtual ICollection<Codominants> Codominants { get; set; }
        public virtual ICollection<CodominantsDescription> CodominantsDescription { get; set; }
        public virtual ICollection<Compaction> Compaction { get; set; }
        public virtual ICollection<Contractor> Contractor { get; set; }
        public virtual ICollection<CrownLevel> CrownLevel { get; set; }
        public virtual ICollection<CrownSector> CrownSector { get; set; }
        public virtual ICollection<CrownShape> CrownShape { get; set; }
        public virtual ICollection<DamageDegree> DamageDegree { get; set; }
        public virtual ICollection<Deadwood> Deadwood { get; set; }
        public virtual ICollection<Defoliation> Defoliation { get; set; }
        public virtual ICollection<EcoValue> EcoValue { get; set; }
        public virtual ICollection<Execution> Execution { get; set; }
        public virtual ICollection<GroupType> GroupType { get; set; }
        public virtual ICollection<Habitat> Habitat { get; set; }
        public virtual ICollection<HabitatValue> HabitatValue { get; set; }
        public virtual ICollection<HealthHazard> HealthHazard { get; set; }
        public virtual ICollection<HistoricalValue> HistoricalValue { get; set; }
        public virtual ICollection<InspectionCycle> InspectionCycle { get; set; }
        public virtual ICollection<Location> Location { get; set; }
        public virtual ICollection<Longevity> Longevity { get; set; }
        public virtual ICollection<Neighborhood> Neighborhood { get; set; }
        public virtual ICollection<Owner> Owner { get; set; }
        public virtual ICollection<Pathogen> Pathogen { get; set; }
        public virtual ICollection<PathogenDirection> PathogenDirection { get; set; }
        public virtual ICollection<PathogenImpact> PathogenImpact { get; set; }
        public virtual ICollection<PathogenLocation> PathogenLocation { get; set; }
        public virtual ICollection<PathogenType> PathogenType { get; set; }
        public virtual ICollection<PlantSpecies> PlantSpecies { get; set; }
        public virtual ICollection<Priority> Priority { get; set; }
        public virtual ICollection<ProtectionStatus> ProtectionStatus { get; set; }
        public virtual ICollection<ReducedStability> ReducedStability { get; set; }
        public virtual ICollection<RootSystem> RootSystem { get; set; }
        public virtual ICollection<SafetyExpectation> SafetyExpectation { get; set; }
        public virtual ICollection<ShootGrowth> ShootGrowth { get; set; }
        public virtual ICollection<ShootLength> ShootLength { get; set; }
        public virtual ICollection<ShootPattern> ShootPattern { get; set; }
        public virtual ICollection<ShrubDamage> ShrubDamage { get; set; }
        public virtual ICollection<ShrubHeightClass> ShrubHeightClass { get; set; }
        public virtual ICollection<ShrubType> ShrubType { get; set; }
        public virtual ICollection<StemFlux> StemFlux { get; set; }
        public virtual ICollection<StemGrowth> StemGrowth { get; set; }
        public virtual ICollection<StemSprecles> StemSprecles { get; set; }
        public virtual ICollection<SurfaceSealing> SurfaceSealing { get; set; }
        public virtual ICollection<Technology> Technology { get; set; }
        public virtual ICollection<ToolAdvice> ToolAdvice { get; set; }
        public virtual ICollection<TotalResult> TotalResult { get; set; }
        public virtual ICollection<TrafficFrequency> TrafficFrequency { get; set; }
        public virtual ICollection<TreeAssociate> TreeAssociate { get; set; }
        public virtual ICollection<TreeSite> TreeSite { get; set; }
        public virtual ICollection<Vigor> Vigor { get; set; }
        public virtual ICollection<Vitality> Vitality { get; set; }
        public virtual ICollection<WorkLimitations> WorkLimitations { get; set; }
        public virtual ICollection<Worker> Worker { get; set; }

        // Configuration stuff

        internal class Configuration : EntityTypeConfiguration<Project>
        {
            public Configuration()
            {
                // WithRequiredPrincipal makes Project the principal end: ProjectSettings uses the
                // project's primary key as its own key and foreign key, and each side requires the
                // other when saving.
                HasRequired(e => e.ProjectSettings).WithRequiredPrincipal(ps => ps.Project);

                // Cascade is off, so deleting a project row while inventory items still reference
                // it fails with a foreign key violation; the items have to be deleted first.
                HasMany(e => e.InventoryItems)
                    .WithRequired(e => e.Project)
                    .HasForeignKey(e => e.ProjectGuid)
                    .WillCascadeOnDelete(false);

                // Work orders follow the same rule: no cascade, so they must be removed before
                // their project.
                HasMany(e => e.WorkOrders)
                    .WithRequired(e => e.Project)
                    .HasForeignKey(e => e.ProjectGuid)
                    .WillCascadeOnDelete(false);

                // Attachments are also held by a required key without cascade, which blocks
                // deleting a project that still has any.
                HasMany(e => e.Attachments)
                    .WithRequired(e => e.Project)
                    .HasForeignKey(e => e.ProjectGuid)
                    .WillCascadeOnDelete(false);

            }
        }
    }
}
