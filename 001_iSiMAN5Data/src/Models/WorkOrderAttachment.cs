/*
 * Attachment of one work order; its D_Attachment row carries the Type value WorkOrder, set by
 * Attachment.Configuration.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace iSiMAN5.Data.Models
{
    public class WorkOrderAttachment : Attachment
    {
        /// <summary>
        /// WorkOrder identifier.
        /// </summary>
        [Required] public Guid WorkOrderGuid { get; set; }
        /// <summary>
        /// Related WorkOrder.
        /// </summary>
        public virtual WorkOrder WorkOrder { get; set; }
    }
}
