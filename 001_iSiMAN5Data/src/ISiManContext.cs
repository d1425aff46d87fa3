/*
 * Maps the inventory model to the database under the "isiman" schema and hooks into saving so that
 * every write stamps times and records a change history. The constructor turns off the database
 * initializer and, once per process, points Entity Framework at a mapping-view cache file that
 * sits beside the assembly. OnModelCreating registers every entity and lookup configuration and
 * adds a RecordState query filter that reads its value and its on/off switch from the context
 * instance. Both SaveChanges overloads first add InventoryItemHistory rows for added or modified
 * history members, then stamp LastChange on tracked entities, and only then let the base class
 * write. Lookup foreign keys in the history are turned into readable text by following the model's
 * association metadata to the lookup entity and asking it for its history value.
 */
using EntityFramework.DynamicFilters;
using InteractivePreGeneratedViews;
using CalroNia.Wpf.Extensions;
using iSiMAN5.Data;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Interfaces;
using iSiMAN5.Data.Repositories;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.MappingViews;
using System.Linq;
using System.Threading.Tasks;

namespace iSiMAN5.Data
{
    /// <summary>
    /// Takes ownership of the connection passed in, so disposing the context also closes and
    /// disposes that connection.
    /// </summary>
    internal class ISiManContext : DbContext, IContext
    {
        #region Filter
        /// <summary>
        /// Read by the "RecordState" filter registered in OnModelCreating; while true, queries on
        /// TrackedEntity types return only rows whose RecordState equals RecordStateFilterValue,
        /// and setting it to false shows records in every state.
        /// </summary>
        public bool RecordStateFilterEnabled { get; set; } = true;
        #endregion Filter

        /// <summary>
        /// Static, so it is shared by all contexts in the process: only the first context
        /// constructed installs the view cache factory, and later instances skip that step.
        /// </summary>
        private static bool _viewCacheFactorySet = false;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ISiManContext"/> class.
        /// </summary>
        /// <param name="connection"></param>
        public ISiManContext(DbConnection connection) :
            base(connection, contextOwnsConnection: true)
        {
            // Disable initializer
            Database.SetInitializer<ISiManContext>(null);

            // ViewCacheFactory: Generation of mapping must be done on compilation
            if (!_viewCacheFactorySet)
            {
                // The flag is set before the factory is installed, so this block runs at most once
                // per process even if the installation below fails.
                _viewCacheFactorySet = true;
                // The cache file is looked for in the folder of the assembly that holds this
                // context, not in the working directory, so it must be deployed next to that
                // assembly.
                string libDir = System.IO.Path.GetDirectoryName(GetType().Assembly.Location);
                // The file name is the full type name plus ".Views.xml", i.e.
                // "iSiMAN5.Data.ISiManContext.Views.xml"; the factory is attached through this
                // instance and, through the static flag above, is not attached again by later
                // contexts.
                InteractiveViews.SetViewCacheFactory(this,
                    new FileViewCacheFactory(System.IO.Path.Combine(libDir, $"{typeof(ISiManContext).FullName}.Views.xml")));
            }

        }

        #endregion Constructors

        /// <summary>
        /// Explicit interface implementation: callers that hold the context as IContext reach the
        /// same Database object that the base DbContext exposes.
        /// </summary>
        System.Data.Entity.Database IContext.Database
        {
            // Returns the base property directly, so operations through IContext and through the
            // context act on one database and connection.
            get { return base.Database; }
        }

        #region DbDbSet
        /// <summary>
        /// Entity sets for the main data; each type's table and key mapping comes from the
        /// Configuration class registered for it in OnModelCreating.
        /// </summary>
        public virtual DbSet<DbSettings> DbSettings { get; set; }
        public virtual DbSet<DbVersion> DbVersions { get; set; }
        public virtual DbSet<BrinonorService> BrinonorServices { get; set; }
        public virtual DbSet<Models.Query> Queries { get; set; }
        public virtual DbSet<Models.Chart> Charts { get; set; }
        public virtual DbSet<ProjectSettings> ProjectSettings { get; set; }
        public virtual DbSet<Project> Projects { get; set; }
        public virtual DbSet<LevelSettings> LevelSettings { get; set; }
        public virtual DbSet<Level> Levels { get; set; }
        public virtual DbSet<UdfSettings> UdfSettings { get; set; }
        public virtual DbSet<UdfOption> UdfOptions { get; set; }
        public virtual DbSet<UdfData> UdfData { get; set; }
        public virtual DbSet<InventoryItem> InventoryItems { get; set; }
        public virtual DbSet<InventoryItemNote> InventoryItemNotes { get; set; }
        public virtual DbSet<InventoryItemGroupSpecies> InventoryItemGroupSpecies { get; set; }
        public virtual DbSet<TreePathogen> TreePathogens { get; set; }
        public virtual DbSet<Work> Works { get; set; }
        public virtual DbSet<InventoryItemHistory> InventoryItemHistory { get; set; }
        public virtual DbSet<WorkOrder> WorkOrders { get; set; }
        public virtual DbSet<Attachment> Attachments { get; set; }
        #endregion DbDbSet

        #region DbLookups
        /// <summary>
        /// Lookup tables; entities reach them through single-property foreign keys, which is what
        /// the history code follows to turn a key into readable text.
        /// </summary>
        public virtual DbSet<Data.Models.Lookuptables.AbioticDamage> AbioticDamage { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Access> Access { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.AgeClass> AgeClass { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.AmenityValue> AmenityValue { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Bark> Bark { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.BioticDamage> BioticDamage { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Branches> Branches { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.BudQuantity> BudQuantity { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Codominants> Codominants { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.CodominantsDescription> CodominantsDescription { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Compaction> Compaction { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Contractor> Contractor { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.CrownLevel> CrownLevel { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.CrownSector> CrownSector { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.CrownShape> CrownShape { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.DamageDegree> DamageDegree { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Deadwood> Deadwood { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Defoliation> Defoliation { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.EcoValue> EcoValue { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Execution> Execution { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.GroupType> GroupType { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Habitat> Habitat { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.HabitatValue> HabitatValue { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.HealthHazard> HealthHazard { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.HistoricalValue> HistoricalValue { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.InspectionCycle> InspectionCycle { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Location> Location { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Longevity> Longevity { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Neighborhood> Neighborhood { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Owner> Owner { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Pathogen> Pathogen { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.PathogenDirection> PathogenDirection { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.PathogenImpact> PathogenImpact { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.PathogenLocation> PathogenLocation { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.PathogenType> PathogenType { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.PlantSpecies> PlantSpecies { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Priority> Priority { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.ProtectionStatus> ProtectionStatus { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.ReducedStability> ReducedStability { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.RootSystem> RootSystem { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.SafetyExpectation> SafetyExpectation { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.ShootGrowth> ShootGrowth { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.ShootLength> ShootLength { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.ShootPattern> ShootPattern { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.ShrubDamage> ShrubDamage { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.ShrubHeightClass> ShrubHeightClass { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.ShrubType> ShrubType { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.StemFlux> StemFlux { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.StemGrowth> StemGrowth { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.StemSprecles> StemSprecles { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.SurfaceSealing> SurfaceSealing { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Technology> Technology { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.ToolAdvice> ToolAdvice { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.TotalResult> TotalResult { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.TrafficFrequency> TrafficFrequency { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.TreeAssociate> TreeAssociate { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.TreeSite> TreeSite { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Vigor> Vigor { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Vitality> Vitality { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.WorkLimitations> WorkLimitations { get; set; }
        public virtual DbSet<Data.Models.Lookuptables.Worker> Worker { get; set; }
        #endregion

        /// <summary>
        /// Filter value used for EFRepository
        /// </summary>
        public RecordStates RecordStateFilterValue { get; set; }

        /// <summary>
        /// Determines whether changing InventoryItem should be reflected in
        /// InventoryItemHistory table or not. 
        /// Defaults to false, which means SaveChanges will fill
        /// InventoryItemHistory table.
        /// </summary>
        public bool DoNotSaveHistory { get; set; }

        /// <summary>
        /// Determines whether SaveChanges will update LastChange column 
        /// in Tree, TreeGroup, Shrub and ShrubGroup
        /// Defaults to false, which means SaveChanges will update
        /// LastChange.
        /// </summary>
        public bool DoNotSaveLastChange { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="DbContext"/> instance will
        /// automatically call <see cref="ChangeTracker"/>.<see cref="DbChangeTracker.DetectChanges()"/>
        /// as part of methods such as <see cref="Set{TEntity}"/> and <see cref="SaveChanges()"/>.
        /// </summary>
        public bool AutoDetectChangesEnabled
        {
            // Pass-through to Configuration, so callers can turn off automatic change detection
            // for bulk work without going through the Configuration object.
            get { return Configuration.AutoDetectChangesEnabled; }
            set { Configuration.AutoDetectChangesEnabled = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the context will create instances of dynamic proxy types
        /// for the entities that are loaded from the database.
        /// When set to true queries will return instances of dynamic proxy types rather than of the model entity types.
        /// Set to true by default.
        /// Note that turning off creation of dynamic proxies will also disable lazy loading of navigation properties
        /// since these lazy loading is implemented by creating derived types known as proxies.
        /// Also, turning off creation of proxies will mean that change tracking of entities is not as effective as
        /// with proxies since the proxies have the ability to do more in the way of notification during change tracking,
        /// which means that some operations may be performed by scanning the entire object-graph.
        /// </summary>
        public bool ProxyCreationEnabled
        {
            // Pass-through to Configuration; like the property above, it affects only this context
            // instance.
            get { return Configuration.ProxyCreationEnabled; }
            set { Configuration.ProxyCreationEnabled = value; }
        }

        /// <summary>
        /// Determines whether is model changed or not.
        /// </summary>
        public bool HasChanges()
        {
            // Asks the change tracker whether any tracked entity is added, modified or deleted;
            // history and LastChange are not produced here, only in the SaveChanges overloads.
            return ChangeTracker.HasChanges();
        }

        /// <summary>
        /// Adds model configurations of each entity into modelBuilder.
        /// </summary>
        /// <param name="modelBuilder">Model builder for context creation.</param>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Database schema
            modelBuilder.HasDefaultSchema("isiman");

            //Conventions
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.OneToManyCascadeDeleteConvention>();
            // With both cascade conventions removed, deleting a principal no longer deletes its
            // dependents by convention; any cascade must be configured in the entity
            // configurations below.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.ManyToManyCascadeDeleteConvention>();

            // Add configurations
            modelBuilder.Configurations.Add(new Models.Project.Configuration());
            // Each entity type has its own Configuration class that supplies the table, key and
            // relationship mapping; an entity whose configuration is left out here is mapped by
            // convention only.
            modelBuilder.Configurations.Add(new Models.ProjectSettings.Configuration());
            modelBuilder.Configurations.Add(new Models.LevelSettings.Configuration());
            modelBuilder.Configurations.Add(new Models.Level.Configuration());
            modelBuilder.Configurations.Add(new Models.UdfSettings.Configuration());
            modelBuilder.Configurations.Add(new Models.DbVersion.Configuration());
            modelBuilder.Configurations.Add(new Models.UdfData.Configuration());
            modelBuilder.Configurations.Add(new Models.LevelUdfData.Configuration());
            modelBuilder.Configurations.Add(new Models.InventoryItemUdfData.Configuration());
            // InventoryItem is registered next to Tree, TreeGroup, Shrub and ShrubGroup, the same
            // types that FillInventoryItemHistory treats separately when it decides whether a
            // history row carries a RelatedEntityGuid.
            modelBuilder.Configurations.Add(new Models.InventoryItem.Configuration());
            modelBuilder.Configurations.Add(new Models.Tree.Configuration());
            modelBuilder.Configurations.Add(new Models.TreeGroup.Configuration());
            modelBuilder.Configurations.Add(new Models.Shrub.Configuration());
            modelBuilder.Configurations.Add(new Models.ShrubGroup.Configuration());
            modelBuilder.Configurations.Add(new Models.InventoryItemGroupSpecies.Configuration());
            modelBuilder.Configurations.Add(new Models.TreePathogen.Configuration());
            modelBuilder.Configurations.Add(new Models.Work.Configuration());
            modelBuilder.Configurations.Add(new Models.InventoryItemHistory.Configuration());
            modelBuilder.Configurations.Add(new Models.WorkOrder.Configuration());
            modelBuilder.Configurations.Add(new Models.Attachment.Configuration());

            // Lookup configurations; these are the principal ends of the single-property foreign
            // keys that the history code resolves to display text.
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.AbioticDamage.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Access.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.AgeClass.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.AmenityValue.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Bark.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.BioticDamage.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Branches.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.BudQuantity.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Codominants.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.CodominantsDescription.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Compaction.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Contractor.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.CrownLevel.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.CrownSector.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.CrownShape.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.DamageDegree.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Deadwood.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Defoliation.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.EcoValue.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Execution.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.GroupType.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Habitat.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.HabitatValue.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.HealthHazard.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.HistoricalValue.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.InspectionCycle.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Location.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Longevity.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Neighborhood.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Owner.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Pathogen.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.PathogenDirection.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.PathogenImpact.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.PathogenLocation.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.PathogenType.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.PlantSpecies.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Priority.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.ProtectionStatus.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.ReducedStability.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.RootSystem.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.SafetyExpectation.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.ShootGrowth.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.ShootLength.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.ShootPattern.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.ShrubDamage.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.ShrubHeightClass.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.ShrubType.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.StemFlux.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.StemGrowth.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.StemSprecles.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.SurfaceSealing.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Technology.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.ToolAdvice.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.TotalResult.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.TrafficFrequency.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.TreeAssociate.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.TreeSite.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Vigor.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Vitality.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.WorkLimitations.Configuration());
            modelBuilder.Configurations.Add(new Data.Models.Lookuptables.Worker.Configuration());

            // Add filters 
            modelBuilder.Filter("RecordState", (TrackedEntity e) => e.RecordState, (ISiManContext ctx) => (int)ctx.RecordStateFilterValue);
            // The filter registered on the previous line compares every TrackedEntity's
            // RecordState with (int)RecordStateFilterValue; this call makes the filter apply only
            // while RecordStateFilterEnabled is true. Both values are read from the context
            // running the query, so each instance can filter differently.
            modelBuilder.EnableFilter("RecordState", (ISiManContext ctx) => ctx.RecordStateFilterEnabled);

        }

        /// <summary>
        /// Saves initial DB version in specified database and releases EFRepository object after.
        /// </summary>
        /// <param name="database">New database where initialization should be done.</param>
        internal async Task InitNewDatabase(IDatabase database)
        {
            // The repository wraps this context, and the using block disposes it once the version
            // row has been saved.
            using (EFRepository repo = new EFRepository(database, this))
            {
                // create new DbVersion entity
                DbVersion dbVersion = new DbVersion
                {
                    Version = Data.Configuration.DB_VERSION,
                    UserName = Data.Configuration.UsernameHandler.Invoke()
                };
                // The version number comes from Data.Configuration.DB_VERSION and the user name
                // from the configured handler, invoked once for this row.
                repo.Insert(dbVersion);
                // Saving goes through the repository, so the row is written in a single
                // asynchronous save.
                await repo.SaveAsync();
            }
        }

        /// <summary>
        /// The hooks run before the base save so that the history rows and LastChange values they
        /// add are written in the same call as the changes that caused them.
        /// </summary>
        public override int SaveChanges()
        {
            // History runs first, while the change tracker still shows only the caller's own
            // edits; RecordState and LastChange are on the exclusion list, so a LastChange value
            // stamped first would not appear in the history anyway.
            FillInventoryItemHistory();
            // A no-op when DoNotSaveLastChange is set.
            UpdateLastChange();
            // Returns the base count, which also includes the InventoryItemHistory rows added by
            // the hook above.
            return base.SaveChanges();
        }

        /// <summary>
        /// Overrides only the parameterless asynchronous overload; the cancellation-token overload
        /// is not overridden here.
        /// </summary>
        public override async Task<int> SaveChangesAsync()
        {
            // Both hooks run on a thread-pool thread and finish before the base save starts, so
            // the context is not used by two threads at once. They may still block that thread on
            // database lookups done by DbSet.Find.
            await Task.Run(() =>
            {
                FillInventoryItemHistory();
                UpdateLastChange();
            });
            // Written only after the history rows and timestamps are in the change tracker, so
            // they go into this save.
            return await base.SaveChangesAsync();
        }

        /// <summary>
        /// Obtains new value of InventoryItemHistory.PropertyName, if it is
        /// of lookup type. Returns null if value is not specified or propery is not of lookup type.
        /// </summary>
        public string GetHistoryEntry(object entity, string propertyName, object value)
        {
            // Stays null unless every step below succeeds: the property is a single-column foreign
            // key, its principal is a lookup implementing IInventoryItemHistoryLookup, value is
            // not null, and a matching record exists.
            string result = null;

            // Find lookup DB set type
            IEnumerable<IRelatedEnd> res1 = ((IObjectContextAdapter)this).ObjectContext.ObjectStateManager.GetRelationshipManager(entity).GetAllRelatedEnds();
            // Takes the first foreign-key association whose dependent side is exactly this one
            // property; composite keys and properties that are not foreign keys are skipped, which
            // leaves the result null.
            AssociationSet associationSet =
                (from end in res1 where end.RelationshipSet is AssociationSet select (AssociationSet)end.RelationshipSet)
                .FirstOrDefault(x => x.ElementType.IsForeignKey && x.ElementType.Constraint.ToProperties.Count == 1 &&
                        x.ElementType.Constraint.ToProperties.Contains(propertyName));
            // The entity must be attached to this context, because its relationship ends are read
            // from the context's ObjectStateManager.
            if (associationSet != null)
            {
                // FromRole is the principal side of the constraint, so the end whose name matches
                // it gives the lookup's entity type in the model.
                System.Data.Entity.Core.Metadata.Edm.EntityType lookupDbSetEntityType = (from nav in associationSet.AssociationSetEnds
                                                    where nav.Name == associationSet.ElementType.Constraint.FromRole.Name
                                                    select nav.EntitySet.ElementType).FirstOrDefault();
                // Entity Framework stores the CLR type of each model type as a custom annotation
                // on its metadata; reading that annotation turns the model type back into a .NET
                // type that Set can use. A missing annotation gives null and ends the lookup.
                Type lookupDbSetType = lookupDbSetEntityType?.MetadataProperties.SingleOrDefault(p => p.Name == @"http://schemas.microsoft.com/ado/2013/11/edm/customannotation:ClrType")?.Value as Type;
                // Lookup types that do not implement the interface have no readable history text,
                // so their keys are left untranslated.
                if (lookupDbSetType != null && typeof(IInventoryItemHistoryLookup).IsAssignableFrom(lookupDbSetType))
                {
                    // Find lookup record in database
                    DbSet dbSet = Set(lookupDbSetType);
                    if (value != null)
                    {
                        // Find checks entities already tracked by the context before it queries
                        // the database, so a lookup added in the same unit of work can still be
                        // resolved; a key with no matching record leaves the result null.
                        if (dbSet.Find(value) is IInventoryItemHistoryLookup lookupRecord)
                        {
                            // The lookup itself decides the text that is stored in the history,
                            // for example a display name instead of its key.
                            result = lookupRecord.GetHistoryValue();
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The names come from nameof, so each entry is a bare property name and excludes that name
        /// on every entity type, not only on the type named here. "Guid" is let back in by
        /// FillInventoryItemHistory for item-level entities.
        /// </summary>
        private static readonly List<string> _historyExclude = new List<string> { nameof(TrackedEntity.LastChange), nameof(TrackedEntity.RecordState), nameof(Tree.Attachments), nameof(TreeGroup.InventoryItemGuid), nameof(TreePathogen.Index), nameof(TreeGroup.ProjectGuid), nameof(TreeGroup.Guid), nameof(Tree.GpsLatitude), nameof(Tree.GpsLongitude), nameof(Tree.GpsHeight), nameof(TreeGroup.GroupGeometry), nameof(Work.GeoTags) };

        /// <summary>
        /// List.Contains uses ordinal, case-sensitive string comparison, so a property that differs
        /// only in case is not excluded.
        /// </summary>
        public bool IsExcludedFromHistory(string propertyName)
        {
            return _historyExclude.Contains(propertyName);
        }

        private void UpdateLastChange()
        {
            // When set, no LastChange is stamped for this save; the flag stays set for later saves
            // until it is cleared.
            if (DoNotSaveLastChange) { return; }

            // Only added and modified entries are stamped; deleted entries keep their old
            // LastChange. Setting RecordState counts as a modification, so soft deletes are
            // stamped.
            var entries = ChangeTracker.Entries().Where(x => x.Entity is TrackedEntity && (x.State == System.Data.Entity.EntityState.Added || x.State == System.Data.Entity.EntityState.Modified));
            // A single local timestamp is read once and applied to every entry, so all rows
            // written in one save share the same LastChange value.
            var now = DateTime.Now;
            foreach (var entry in entries)
            {
                ((TrackedEntity)entry.Entity).LastChange = now;
            }
        }

        private void FillInventoryItemHistory()
        {
            // When set, no history rows are written for this save, including the summary rows for
            // state changes.
            if (DoNotSaveHistory) { return; }

            // Only entries added or modified in this unit of work are logged; EF-level deletions
            // produce no history, because removal is expressed through RecordState.
            var entries = ChangeTracker.Entries().Where(x => x.Entity is IInventoryItemHistoryMember && (x.State == System.Data.Entity.EntityState.Added || x.State == System.Data.Entity.EntityState.Modified));
            // A single timestamp is used for every history row produced by one save, so the rows
            // of one save can be grouped by Date.
            var now = DateTime.Now;
            foreach (var entry in entries)
            {
                IInventoryItemHistoryMember entity = entry.Entity as IInventoryItemHistoryMember;
                if (entity != null)
                {
                    // The RecordState property entry is passed along so GetEntityState can tell
                    // whether RecordState itself changed in this edit.
                    DbPropertyEntry recordState = entry.Property(nameof(iSiMAN5.Data.Models.Base.TrackedEntity.RecordState));
                    // Example: a Modified entry whose RecordState went from Deleted back to
                    // another state yields Restored; a Modified entry whose RecordState is now
                    // Archived yields Archived, whatever else changed.
                    var state = GetEntityState(entry.State, entity.RecordState, recordState);
                    Guid? relatedEntityGuid;
                    // Item-level types get a null RelatedEntityGuid, so their rows point only at
                    // InventoryItemGuid; every other EntityType value stores its own Guid, which
                    // ties the row to the child record inside the item.
                    switch (entity.EntityType)
                    {
                        case (Models.EntityType.Tree):
                        case (Models.EntityType.TreeGroup):
                        case (Models.EntityType.Shrub):
                        case (Models.EntityType.ShrubGroup):
                            relatedEntityGuid = null;
                            break;
                        default:
                            relatedEntityGuid = entity.Guid;
                            break;
                    }
                    // Added and Modified produce one row per changed property; Deleted, Archived,
                    // ParentRemoved and Restored drop to the else branch and produce a single
                    // summary row with no property name.
                    if (state == Models.EntityState.Added || state == Models.EntityState.Modified)
                    {
                        // Iterates the scalar properties of the entity, so navigation properties
                        // never appear in the history.
                        foreach (string propertyName in entry.CurrentValues.PropertyNames)
                        { // Pre kazdu property datavej tabulky
                            // Excluded names are skipped, except that "Guid" is recorded for
                            // item-level entities. Example: adding a TreeGroup writes a "Guid" row
                            // holding the new key, while a child entity's Guid is skipped because
                            // it is already stored in RelatedEntityGuid.
                            if (!IsExcludedFromHistory(propertyName) ||
                                (propertyName == nameof(TreeGroup.Guid) && (relatedEntityGuid == null)))
                            {
                                DbPropertyEntry p = entry.Property(propertyName);
                                // Modified entities log only properties marked modified. Added
                                // entities log every property whose value is non-null and does not
                                // render as an empty string, so unset fields of a new record add
                                // no rows.
                                if (p.IsModified ||
                                    (entry.State == System.Data.Entity.EntityState.Added && p.CurrentValue != null && !string.IsNullOrEmpty(p.CurrentValue.ToString())))
                                {
                                    /*
                                    Ukladaj len ked:
                                    * Property je definovana a nie je NULL v takom pripade sa editacia zaznamu (ak by sa separovala)
                                    * zmensi o polozky, ktore nie su naplnene napr. LowLevel
                                    * Property je IsModified == true
                                    */
                                    Guid? oldValueGuid = null;
                                    Guid? newValueGuid = null;
                                    // An added entity has no original values, so its OldValue is
                                    // always null.
                                    object oldValue = (entry.State == System.Data.Entity.EntityState.Modified) ? p.OriginalValue : null;
                                    object newValue = p.CurrentValue;

                                    // Decode Guid to string in case of lookup field
                                    if (propertyName.EndsWith("Guid") && propertyName.Length > "Guid".Length)
                                    {
                                        // Find lookup DB set type
                                        IEnumerable<IRelatedEnd> res1 = ((IObjectContextAdapter)this).ObjectContext.ObjectStateManager.GetRelationshipManager(entry.Entity).GetAllRelatedEnds();
                                        // Same resolution as GetHistoryEntry, done inline: the
                                        // single-property foreign key with this name leads to the
                                        // principal lookup type.
                                        AssociationSet associationSet =
                                            (from end in res1 where end.RelationshipSet is AssociationSet select (AssociationSet)end.RelationshipSet)
                                            .FirstOrDefault(x => x.ElementType.IsForeignKey && x.ElementType.Constraint.ToProperties.Count == 1 &&
                                                    x.ElementType.Constraint.ToProperties.Contains(propertyName));
                                        if (associationSet != null)
                                        {
                                            System.Data.Entity.Core.Metadata.Edm.EntityType lookupDbSetEntityType = (from nav in associationSet.AssociationSetEnds
                                                                                where nav.Name == associationSet.ElementType.Constraint.FromRole.Name
                                                                                select nav.EntitySet.ElementType).FirstOrDefault();
                                            Type lookupDbSetType = lookupDbSetEntityType?.MetadataProperties.SingleOrDefault(mp => mp.Name == @"http://schemas.microsoft.com/ado/2013/11/edm/customannotation:ClrType")?.Value as Type;
                                            // Lookups that do not implement
                                            // IInventoryItemHistoryLookup keep the raw key as
                                            // text, and their Guid columns stay null.
                                            if (lookupDbSetType != null && typeof(IInventoryItemHistoryLookup).IsAssignableFrom(lookupDbSetType))
                                            {
                                                // Find lookup record in database
                                                DbSet dbSet = Set(lookupDbSetType);
                                                if (oldValue != null)
                                                {
                                                    // Find checks the context's tracked entities first
                                                    // and otherwise queries the database, so each
                                                    // resolved key can cost a round trip during the
                                                    // save.
                                                    if (dbSet.Find(oldValue) is IInventoryItemHistoryLookup lookupRecord)
                                                    {
                                                        // The raw key is kept in OldValueGuid before the
                                                        // value is replaced with its display text. If the
                                                        // key cannot be found, the raw Guid stays in
                                                        // OldValue and OldValueGuid stays null.
                                                        oldValueGuid = oldValue as Guid?;
                                                        oldValue = lookupRecord.GetHistoryValue();
                                                    }
                                                }
                                                if (newValue != null)
                                                {
                                                    if (dbSet.Find(newValue) is IInventoryItemHistoryLookup lookupRecord)
                                                    {
                                                        // Same rule for the new value: display text goes to
                                                        // NewValue and the key to NewValueGuid, but only
                                                        // when the lookup record exists.
                                                        newValueGuid = newValue as Guid?;
                                                        newValue = lookupRecord.GetHistoryValue();
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The username handler is invoked once for each history row,
                                    // so it is called many times during one save.
                                    InventoryItemHistory record = new InventoryItemHistory()
                                    {
                                        Author = Data.Configuration.UsernameHandler.Invoke(),
                                        Date = now,
                                        EntityState = state,
                                        EntityType = entity.EntityType,
                                        InventoryItemGuid = entity.InventoryItemGuid,
                                        PropertyName = propertyName,
                                        RelatedEntityGuid = relatedEntityGuid,
                                        OldValue = ValueToString(oldValue),
                                        OldValueGuid = oldValueGuid,
                                        NewValue = ValueToString(newValue), // Konverzia na string
                                        NewValueGuid = newValueGuid,
                                    };
                                    // Adding the row to the DbSet marks it Added, so the base save
                                    // that follows writes it together with the entity change.
                                    InventoryItemHistory.Add(record);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Example: when an item is removed, its own ParentRemoved row is written
                        // (its RelatedEntityGuid is null), but the child records marked
                        // ParentRemoved along with it are skipped, so one removal does not produce
                        // a row for every child.
                        if (state != Models.EntityState.ParentRemoved || relatedEntityGuid == null)
                        {
                            InventoryItemHistory record = new InventoryItemHistory()
                            {
                                Author = Data.Configuration.UsernameHandler.Invoke(),
                                Date = now,
                                EntityState = state,
                                EntityType = entity.EntityType,
                                InventoryItemGuid = entity.InventoryItemGuid,
                                RelatedEntityGuid = relatedEntityGuid,
                            };
                            InventoryItemHistory.Add(record);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps Entity Framework's entry state and the entity's RecordState to the history state.
        /// </summary>
        private Models.EntityState GetEntityState(System.Data.Entity.EntityState state, RecordStates recordState, DbPropertyEntry recordStateProperty)
        {
            // Added wins over RecordState, so a record inserted already marked as deleted is still
            // logged as Added with its property values.
            if (state == System.Data.Entity.EntityState.Added) { return Models.EntityState.Added; }
            // The current RecordState is what counts, so editing a record that is already Deleted
            // logs another Deleted summary row instead of property rows.
            switch (recordState)
            {
                case (RecordStates.Deleted): return Models.EntityState.Deleted;
                case (RecordStates.Archived): return Models.EntityState.Archived;
                case (RecordStates.ParentRemoved): return Models.EntityState.ParentRemoved;
                // RecordState changed to any other value means the record was brought back
                // (Restored); if RecordState did not change, this is an ordinary edit (Modified).
                default: return (recordStateProperty.IsModified) ? Models.EntityState.Restored : Models.EntityState.Modified;
            }
        }

        /// <summary>
        /// Converts value to string.
        /// </summary>
        /// <param name="value">Value to convert; DateTime is converted in invariant format.</param>
        private string ValueToString(object value)
        {
            // DateTime values are formatted invariantly so stored history does not depend on the
            // current culture; other values use their own ToString, which can depend on culture,
            // and null stays null.
            if (value is DateTime dt) { return ((DateTime?)dt).ToInvariantString(); }
            else { return value?.ToString(); }
        }
    }
}
