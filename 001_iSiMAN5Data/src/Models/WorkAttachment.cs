/*
 * Attachment of one work; its D_Attachment row carries the Type value Work, set by
 * Attachment.Configuration.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace iSiMAN5.Data.Models
{
    public class WorkAttachment : Attachment
    {
        /// <summary>
        /// Work identifier.
        /// </summary>
        [Required] public Guid WorkGuid { get; set; }
        /// <summary>
        /// Related Work.
        /// </summary>
        public virtual Work Work { get; set; }
    }
}
