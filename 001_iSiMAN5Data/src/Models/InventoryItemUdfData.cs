/*
 * Holds one inventory item's value for a project-wide user-defined field and joins the inventory
 * item history as an entity of type Udf. The configuration binds UdfSettingsGuid to
 * ProjectUdfSettings, making these the rows that ProjectUdfSettings collects and deletes with
 * itself.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Interfaces;

namespace iSiMAN5.Data.Models
{
    public class InventoryItemUdfData : UdfData, IInventoryItemHistoryMember
    {
        /// <summary>
        /// Computed and not stored, so every instance reports Udf.
        /// </summary>
        [NotMapped]
        public EntityType EntityType => EntityType.Udf;

        [Required]
        public Guid InventoryItemGuid { get; set; }

        public virtual InventoryItem InventoryItem { get; set; }

        [Required]
        [Column("UdfSettingsGuid")]
        public Guid UdfSettingsGuid { get; set; }

        public virtual ProjectUdfSettings ProjectUdfSettings { get; set; }

        // configuration stuff

        internal class Configuration : System.Data.Entity.ModelConfiguration.EntityTypeConfiguration<InventoryItemUdfData>
        {
            public Configuration()
            {
                HasRequired(e => e.ProjectUdfSettings)
                    .WithMany(e => e.UdfData)
                    .HasForeignKey(e => e.UdfSettingsGuid);
            }
        }
    }
}
