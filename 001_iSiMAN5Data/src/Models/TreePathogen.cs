/*
 * Maps one pathogen finding on a tree to D_TreePathogen. Each finding must name a pathogen and
 * where it was found, and may add a direction and an impact. It also holds an index, an optional
 * quantity and an optional embedded attachment. As an IInventoryItemHistoryMember it always
 * reports EntityType.TreePathogen, so its changes can be logged against InventoryItemGuid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Linq.Expressions;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Interfaces;

namespace iSiMAN5.Data.Models
{
    [Table("D_TreePathogen")]
    public class TreePathogen : TrackedEntity, IInventoryItemHistoryMember
    {
        #region Not mapped

        /// <summary>
        /// Computed and not stored; it is the same for every row of this type.
        /// </summary>
        [NotMapped]
        public EntityType EntityType => EntityType.TreePathogen;
        #endregion

        #region Database mapping

        public Guid InventoryItemGuid { get; set; }
        public Guid PathogenGuid { get; set; }
        public Guid PathogenLocationGuid { get; set; }
        public Guid? PathogenDirectionGuid { get; set; }
        public Guid? PathogenImpactGuid { get; set; }
        
        [Required]
        public int Index { get; set; }
        public int? Quantity { get; set; }
        /// <summary>
        /// The attachment's bytes go into a binary column in this row, with its file name beside
        /// it; no separate attachment table is used.
        /// </summary>
        public byte[] Attachment { get; set; }
        public string AttachmentName { get; set; }
        
        public virtual Pathogen Pathogen { get; set; }
        public virtual PathogenLocation PathogenLocation { get; set; }
        public virtual PathogenDirection PathogenDirection { get; set; }
        public virtual PathogenImpact PathogenImpact { get; set; }

        public virtual Tree Tree { get; set; }
        #endregion

        internal class Configuration : EntityTypeConfiguration<TreePathogen>
        {
            public Configuration()
            {
                // Pathogen and location are required and their keys are non-nullable, so a finding
                // cannot be saved without both.
                HasRequired(e => e.Pathogen)
                    .WithMany()
                    .HasForeignKey(e => e.PathogenGuid);

                HasRequired(e => e.PathogenLocation)
                    .WithMany()
                    .HasForeignKey(e => e.PathogenLocationGuid);

                // Direction and impact are optional one-way links; a null key leaves them unset.
                HasOptional(e => e.PathogenDirection)
                    .WithMany()
                    .HasForeignKey(e => e.PathogenDirectionGuid);

                HasOptional(e => e.PathogenImpact)
                    .WithMany()
                    .HasForeignKey(e => e.PathogenImpactGuid);
            }
        }
    }
}
