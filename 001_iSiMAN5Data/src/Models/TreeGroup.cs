/*
 * Describes a group of trees as an inventory record and tells Entity Framework how to map it. A
 * new group starts with an empty species collection, and each species row points back to its group
 * through its InventoryItemGuid. The group type, location and safety expectation are optional
 * lookups, each held as a nullable Guid key next to its navigation property, and the nested
 * Configuration links each key to its property.
 */
using iSiMAN5.Data.Models.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models
{
    public class TreeGroup : InventoryItem, IInventoryItemHistoryMember, IInventoryItemGroup
    {

        /// <summary>
        /// Runs the base constructor, then starts with an empty set so species can be added to a
        /// new group without a null check.
        /// </summary>
        public TreeGroup() : base()
        {
            InventoryItemGroupSpecies = new HashSet<InventoryItemGroupSpecies>();
        }
        /// <summary>
        /// Because this is an override, it yields TreeGroup even when the object is held as an
        /// InventoryItem, unlike EntityType below, which only hides the base member with new.
        /// </summary>
        [NotMapped]
        public override InventoryItemTypes Type {
            get { return InventoryItemTypes.TreeGroup; }
        }
        [NotMapped]
        public new EntityType EntityType { get { return iSiMAN5.Data.Models.EntityType.TreeGroup; } }

        /// <summary>
        /// Read-only alias of the inherited Guid; NotMapped keeps it out of the table.
        /// </summary>
        [NotMapped]
        public new Guid InventoryItemGuid { get { return Guid; } }

        [Column("SafetyExpectationGuid")]
        public Guid? SafetyExpectationGuid { get; set; }

        [Column("LocationGuid")]
        public Guid? LocationGuid { get; set; }

        [Column("GroupTypeGuid")]
        public Guid? GroupTypeGuid { get; set; }

        [Column("GroupGeometry")]
        public string GroupGeometry { get; set; }

        [Column("GroupCanopyCoverage")]
        public decimal? GroupCanopyCoverage { get; set; }

        [Column("GroupLength")]
        public decimal? GroupLength { get; set; }

        [Column("GroupWidth")]
        public decimal? GroupWidth { get; set; }

        [Column("BrinonorId")]
        public int? BrinonorId { get; set; }

        public virtual ICollection<InventoryItemGroupSpecies> InventoryItemGroupSpecies { get; set; }

        public virtual GroupType GroupType { get; set; }

        public virtual Location Location { get; set; }

        public virtual SafetyExpectation SafetyExpectation { get; set; }

        internal class Configuration : EntityTypeConfiguration<TreeGroup>
        {
            public Configuration()
            {
                // Each species row must have a group. With cascade off, deleting a group does not
                // delete its species rows in the database, so those rows must be removed first.
                HasMany(e => e.InventoryItemGroupSpecies)
                    .WithRequired(e => e.TreeGroup)
                    .HasForeignKey(e => e.InventoryItemGuid)
                    .WillCascadeOnDelete(false);

                // WithMany() with no argument means the lookup needs no collection of groups; a
                // null GroupTypeGuid leaves GroupType null.
                HasOptional(e => e.GroupType)
                    .WithMany()
                    .HasForeignKey(e => e.GroupTypeGuid);

                HasOptional(e => e.Location)
                    .WithMany()
                    .HasForeignKey(e => e.LocationGuid);

                HasOptional(e => e.SafetyExpectation)
                    .WithMany()
                    .HasForeignKey(e => e.SafetyExpectationGuid);
            }
        }
    }
}
