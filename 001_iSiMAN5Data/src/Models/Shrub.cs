/*
 * Adds a single shrub as a kind of InventoryItem. On top of the base item it has a species, height
 * class, damage and type from lookup tables, a GPS position and canopy coverage. It reports
 * InventoryItemTypes.Shrub and EntityType.Shrub. As a history member it gives its own Guid as the
 * item key, because the shrub is itself the inventory item. Configuration makes each lookup an
 * optional one-way link.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Linq.Expressions;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.Data.Models.Interfaces;

namespace iSiMAN5.Data.Models
{
    public class Shrub : InventoryItem, IInventoryItemHistoryMember, IInventoryItemSingle
    {
        #region Not mapped

        [NotMapped]
        public override InventoryItemTypes Type => InventoryItemTypes.Shrub;

        [NotMapped]
        public EntityType EntityType => EntityType.Shrub;

        /// <summary>
        /// Unlike Work or TreePathogen, which point to an item, a shrub is the item, so its own key
        /// serves as the history key.
        /// </summary>
        [NotMapped]
        public Guid InventoryItemGuid => Guid;
        
        #endregion

        #region Database mapping

        /// <summary>
        /// These explicit column names fix the stored names; ShrubGroup names GroupCanopyCoverage
        /// the same way.
        /// </summary>
        [Column("PlantSpeciesGuid")]
        public Guid? PlantSpeciesGuid { get; set; }
        public Guid? ShrubHeightClassGuid { get; set; }
        public Guid? ShrubDamageGuid { get; set; }
        public Guid? ShrubTypeGuid { get; set; }
        
        [Column("GpsLatitude")]
        public decimal? GpsLatitude { get; set; }
        
        [Column("GpsLongitude")]
        public decimal? GpsLongitude { get; set; }
        
        [Column("GpsHeight")]
        public decimal? GpsHeight { get; set; }
        
        [Column("GroupCanopyCoverage")]
        public decimal? GroupCanopyCoverage { get; set; }

        public virtual PlantSpecies PlantSpecies { get; set; }
        public virtual ShrubDamage ShrubDamage { get; set; }
        public virtual ShrubHeightClass ShrubHeightClass { get; set; }
        public virtual ShrubType ShrubType { get; set; }
        #endregion

        internal class Configuration : EntityTypeConfiguration<Shrub>
        {
            public Configuration()
            {
                // All four lookups are optional and one-way: a null key leaves the value unset,
                // and the lookup tables keep no list of shrubs.
                HasOptional(e => e.PlantSpecies)
                    .WithMany()
                    .HasForeignKey(e => e.PlantSpeciesGuid);

                HasOptional(e => e.ShrubDamage)
                    .WithMany()
                    .HasForeignKey(e => e.ShrubDamageGuid);

                HasOptional(e => e.ShrubHeightClass)
                    .WithMany()
                    .HasForeignKey(e => e.ShrubHeightClassGuid);

                HasOptional(e => e.ShrubType)
                    .WithMany()
                    .HasForeignKey(e => e.ShrubTypeGuid);
            }
        }
    }
}
