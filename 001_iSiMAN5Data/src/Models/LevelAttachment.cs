/*
 * Attachment of one level; its D_Attachment row carries the Type value Level, set by
 * Attachment.Configuration.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace iSiMAN5.Data.Models
{
    public class LevelAttachment : Attachment
    {
        /// <summary>
        /// Level identifier.
        /// </summary>
        [Required] public Guid LevelGuid { get; set; }
        /// <summary>
        /// Related Level.
        /// </summary>
        public virtual Level Level { get; set; }
    }
}
