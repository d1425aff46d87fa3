/*
 * Attachment of one project; its D_Attachment row carries the Type value Project, set by
 * Attachment.Configuration.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace iSiMAN5.Data.Models
{
    public class ProjectAttachment : Attachment
    {
        /// <summary>
        /// Project identifier.
        /// </summary>
        [Required] public Guid ProjectGuid { get; set; }
        /// <summary>
        /// Related Project.
        /// </summary>
        public virtual Project Project { get; set; }
    }
}
