/*
 * Abstract base of all attachments, stored as one hierarchy in D_Attachment. Configuration tells
 * the five subclasses apart by the integer Type column, using AttachmentTypes values. The file
 * bytes and the thumbnail are separate entities on the same table: each is tied one-to-one to its
 * Attachment, which is the principal, and shares its key. This keeps the large byte columns out of
 * ordinary attachment queries until Data or Thumbnail is used.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models
{
    [Table("D_Attachment")]
    public abstract partial class Attachment: TrackedEntity
    {
        /// <summary>Table and column names that the raw SQL of QueriesBase and its subclasses is built from.</summary>
        public const string TABLE_NAME = "D_Attachment";
        public const string DEF_Data = nameof(AttachmentData.Data);
        public const string DEF_DiskStorageFileName = nameof(DiskStorageFileName);
        public const string DEF_Guid = nameof(Guid);

        /// <summary>
        /// Attachment name.
        /// </summary>
        [Required] public string Name { get; set; }
        /// <summary>
        /// File extension.
        /// </summary>
        [Required] public string Extension { get; set; }
        /// <summary>
        /// File name in disk storage.
        /// </summary>
        public string DiskStorageFileName { get; set; }
        /// <summary>
        /// Comments.
        /// </summary>
        public string Comments { get; set; }
        /// <summary>
        /// Type of attachment.
        /// </summary>
        [Required] public AttachmentDataTypes DataType { get; set; }
        /// <summary>
        /// Index in BRINONOR3D database.
        /// </summary>
        public int? BrinonorId { get; set; }

        /// <summary>
        /// Predefined attachment types.
        /// </summary>
        public enum AttachmentDataTypes
        {
            /// <summary>
            /// Stored as its integer value (Image 0 through Other 7), so reordering or inserting
            /// members changes the meaning of saved rows.
            /// </summary>
            Image,
            Audio,
            Video,
            Word,
            Excel,
            PowerPoint,
            Pdf,
            Other
        }
        
        /// <summary>
        /// Predefined attachment table types for table per type inheritance.
        /// </summary>
        public enum AttachmentTypes
        {
            /// <summary>
            /// These integers (Project 0 through WorkOrder 4) are written to the Type column, so
            /// reordering members would move saved rows to another subclass.
            /// </summary>
            Project,
            Level,
            InventoryItem,
            Work,
            WorkOrder
        }
        
        /// <summary>
        /// Related AttachmentData.
        /// </summary>
        public virtual AttachmentData Data { get; set; }
        
        /// <summary>
        /// Related AttachmentThumbnail.
        /// </summary>
        public virtual AttachmentThumbnail Thumbnail { get; set; }
    }

    public partial class Attachment
    {
        /// <summary>
        /// Configuration for Entity Framework
        /// </summary>
        internal class Configuration : EntityTypeConfiguration<Attachment>
        {
            public Configuration()
            {
                // Each subclass gets a fixed Type value; for example, LevelAttachment rows have
                // Type 1 and are loaded only as LevelAttachment.
                Map<ProjectAttachment>(m => m.Requires("Type").HasValue((int)AttachmentTypes.Project));
                Map<LevelAttachment>(m => m.Requires("Type").HasValue((int)AttachmentTypes.Level));
                Map<InventoryItemAttachment>(m => m.Requires("Type").HasValue((int)AttachmentTypes.InventoryItem));
                Map<WorkAttachment>(m => m.Requires("Type").HasValue((int)AttachmentTypes.Work));
                Map<WorkOrderAttachment>(m => m.Requires("Type").HasValue((int)AttachmentTypes.WorkOrder));

                // The link is required on both ends, so each Attachment pairs with exactly one
                // AttachmentData that shares its key.
                this.HasRequired(e => e.Data)
                    .WithRequiredPrincipal(x => x.Attachment);
                
                // The thumbnail follows the same rule: exactly one AttachmentThumbnail per
                // Attachment, sharing its key.
                this.HasRequired(e => e.Thumbnail)
                    .WithRequiredPrincipal(x => x.Attachment);
            }
        }
    }
}
