/*
 * Maps one node of a level hierarchy to D_Level. A level may have a parent, has child levels, and
 * follows the LevelSettings that defines its kind. It holds inventory items, user-defined field
 * data and attachments. As an IInventoryItemHistoryLookup it gives its Name as readable text.
 * Every child relationship has cascade off, so removing a level in the database first needs its
 * children, items, data and attachments removed or moved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Linq.Expressions;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Interfaces;

namespace iSiMAN5.Data.Models
{
    [Table("D_Level")]
    public class Level : TrackedEntity, IInventoryItemHistoryLookup
    {
        /// <summary>
        /// Seeds every child collection empty so they can be filled before the level is saved.
        /// </summary>
        public Level()
        {
            ChildLevels = new HashSet<Level>();
            UdfData = new HashSet<LevelUdfData>();
            InventoryItems = new HashSet<InventoryItem>();
            Attachments = new HashSet<LevelAttachment>();
        }

        #region Database mapping

        /// <summary>
        /// Null on top-level nodes, which have no parent.
        /// </summary>
        public Guid? ParentGuid { get; set; }
        public Guid LevelSettingsGuid { get; set; }

        [Required]
        public string Name { get; set; }
        public string Comments { get; set; }
        
        public virtual Level ParentLevel { get; set; }
        public virtual LevelSettings LevelSettings { get; set; }
        
        public int? BrinonorId { get; set; }
        
        public virtual ICollection<Level> ChildLevels { get; set; }

        public virtual ICollection<LevelUdfData> UdfData { get; set; }

        public virtual ICollection<InventoryItem> InventoryItems { get; set; }

        public virtual ICollection<LevelAttachment> Attachments { get; set; }
        #endregion

        /// <summary>
        /// Gives the level's readable form for history lookups: the Name as it is at the time of
        /// the call.
        /// </summary>
        public string GetHistoryValue()
        {
            return Name;
        }

        internal class Configuration : EntityTypeConfiguration<Level>
        {
            public Configuration()
            {
                // Self-reference: each child points to its parent through ParentGuid. A level with
                // children cannot be deleted in the database while they remain.
                HasMany(e => e.ChildLevels)
                    .WithOptional(e => e.ParentLevel)
                    .HasForeignKey(e => e.ParentGuid)
                    .WillCascadeOnDelete(false);

                HasMany(e => e.UdfData)
                    .WithRequired(e => e.Level)
                    .HasForeignKey(e => e.LevelGuid)
                    .WillCascadeOnDelete(false);

                // Each inventory item must belong to a level; with cascade off, a level that holds
                // items cannot be deleted while they remain.
                HasMany(e => e.InventoryItems)
                    .WithRequired(e => e.Level)
                    .HasForeignKey(e => e.LevelGuid)
                    .WillCascadeOnDelete(false);

                HasMany(e => e.Attachments)
                    .WithRequired(e => e.Level)
                    .HasForeignKey(e => e.LevelGuid)
                    .WillCascadeOnDelete(false);
            }
        }
    }
}
