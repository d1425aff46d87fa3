/*
 * Holds an attachment's file bytes as their own entity on D_Attachment, so they load only through
 * the Attachment's Data navigation.
 */
using System.ComponentModel.DataAnnotations.Schema;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models
{
    [Table("D_Attachment")]
    public class AttachmentData : BaseEntity
    {
        public byte[] Data { get; set; }
        
        /// <summary>
        /// Related Attachment.
        /// </summary>
        public virtual Attachment Attachment { get; set; }
    }
}
