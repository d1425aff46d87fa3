/*
 * Records one change to an inventory item: when and by whom, which kind of entity and which
 * property changed, and the old and new values. A value can be kept as text, as a Guid, or both,
 * because each form has its own column. Every row must point to an existing inventory item.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Linq.Expressions;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Interfaces;
using iSiMAN5.Data.Repositories;

namespace iSiMAN5.Data.Models
{
    [Table("D_InventoryItemHistory")]
    public class InventoryItemHistory : BaseEntity
    {
        /// <summary>Table and column names that the raw SQL of QueriesBase and its subclasses is built from.</summary>
        public const string TABLE_NAME = "D_InventoryItemHistory";
        public const string DEF_Author = nameof(Author);
        public const string DEF_Date = nameof(Date);
        public const string DEF_EntityState = nameof(EntityState);
        public const string DEF_EntityType = nameof(EntityType);
        public const string DEF_Guid = nameof(Guid);
        public const string DEF_InventoryItemGuid = nameof(InventoryItemGuid);
        public const string DEF_NewValue = nameof(NewValue);
        public const string DEF_OldValue = nameof(OldValue);
        public const string DEF_PropertyName = nameof(PropertyName);
        public const string DEF_RelatedEntityGuid = nameof(RelatedEntityGuid);

        public Guid InventoryItemGuid { get; set; }

        public DateTime Date { get; set; }
        
        [Required]
        public string Author { get; set; }
        
        /// <summary>
        /// Together with EntityType, names the changed entity when it is not the item itself, such
        /// as a work or a tree pathogen.
        /// </summary>
        public Guid? RelatedEntityGuid { get; set; }
        
        public EntityType EntityType { get; set; }
        
        public EntityState EntityState { get; set; }
        
        public string PropertyName { get; set; }
        
        public string OldValue { get; set; }
        
        public Guid? OldValueGuid { get; set; }

        public string NewValue { get; set; }
        
        public Guid? NewValueGuid { get; set; }
        
        public virtual InventoryItem InventoryItem { get; set; }
        
        internal class Configuration : EntityTypeConfiguration<InventoryItemHistory>
        {
            public Configuration()
            {
                // Required link with no collection on InventoryItem and cascade off, so an item
                // that still has history rows cannot be deleted in the database until those rows
                // are gone.
                HasRequired(e => e.InventoryItem)
                    .WithMany()
                    .HasForeignKey(e => e.InventoryItemGuid)
                    .WillCascadeOnDelete(false);
            }
        }
    }
}
