/*
 * Adds a group of shrubs as a kind of InventoryItem, with a geometry held as text, length, width,
 * canopy coverage, an optional location and group type, and a list of the species in the group. It
 * reports InventoryItemTypes.ShrubGroup and EntityType.ShrubGroup. As a history member it gives
 * its own Guid as the item key. Configuration ties each species row back to the group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Linq.Expressions;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.Data.Models.Interfaces;

namespace iSiMAN5.Data.Models
{
    public class ShrubGroup : InventoryItem, IInventoryItemHistoryMember, IInventoryItemGroup
    {
        /// <summary>
        /// The species list starts empty so species can be added before the group is saved.
        /// </summary>
        public ShrubGroup()
        {
            InventoryItemGroupSpecies = new HashSet<InventoryItemGroupSpecies>();
        }
        
        #region Not mapped
        
        [NotMapped]
        public override InventoryItemTypes Type => InventoryItemTypes.ShrubGroup;

        [NotMapped]
        public EntityType EntityType => EntityType.ShrubGroup;

        /// <summary>
        /// The group is itself the inventory item, so its own key serves as the history key.
        /// </summary>
        [NotMapped]
        public Guid InventoryItemGuid => Guid;
        
        #endregion

        #region Database mapping

        [Column("LocationGuid")]
        public Guid? LocationGuid { get; set; }
        
        [Column("GroupTypeGuid")]
        public Guid? GroupTypeGuid { get; set; }
        
        /// <summary>
        /// Stored as free text; nothing here parses or checks its format.
        /// </summary>
        [Column("GroupGeometry")]
        public string GroupGeometry { get; set; }
        
        /// <summary>
        /// Mapped to the same column name as Shrub.GroupCanopyCoverage.
        /// </summary>
        [Column("GroupCanopyCoverage")]
        public decimal? GroupCanopyCoverage { get; set; }
        
        [Column("GroupLength")]
        public decimal? GroupLength { get; set; }
        
        [Column("GroupWidth")]
        public decimal? GroupWidth { get; set; }
        
        public virtual ICollection<InventoryItemGroupSpecies> InventoryItemGroupSpecies { get; set; }
        public virtual GroupType GroupType { get; set; }
        public virtual Location Location { get; set; }
        #endregion
        
        internal class Configuration : EntityTypeConfiguration<ShrubGroup>
        {
            public Configuration()
            {
                // Each species row must point to this group through its InventoryItemGuid. With
                // cascade off, a group that still lists species cannot be deleted in the database
                // until those rows are removed.
                HasMany(e => e.InventoryItemGroupSpecies)
                    .WithRequired(e => e.ShrubGroup)
                    .HasForeignKey(e => e.InventoryItemGuid)
                    .WillCascadeOnDelete(false);

                // Group type and location are optional one-way links; a null key leaves them
                // unset.
                HasOptional(e => e.GroupType)
                    .WithMany()
                    .HasForeignKey(e => e.GroupTypeGuid);

                HasOptional(e => e.Location)
                    .WithMany()
                    .HasForeignKey(e => e.LocationGuid);
            }
        }
    }
}
