/*
 * Holds an attachment's thumbnail bytes as its own entity on D_Attachment, so they load only
 * through the Attachment's Thumbnail navigation.
 */
using System.ComponentModel.DataAnnotations.Schema;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models
{
    [Table("D_Attachment")]
    public class AttachmentThumbnail : BaseEntity
    {
        public byte[] Thumbnail { get; set; }
        
        /// <summary>
        /// Related Attachment.
        /// </summary>
        public virtual Attachment Attachment { get; set; }
    }
}
