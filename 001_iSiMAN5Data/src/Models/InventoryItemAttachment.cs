/*
 * Attachment of one inventory item; its D_Attachment row carries the Type value InventoryItem, set
 * by Attachment.Configuration.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace iSiMAN5.Data.Models
{
    public class InventoryItemAttachment : Attachment
    {
        /// <summary>
        /// InventoryItem identifier.
        /// </summary>
        [Required] public Guid InventoryItemGuid { get; set; }
        /// <summary>
        /// Related InventoryItem.
        /// </summary>
        public virtual InventoryItem InventoryItem { get; set; }
    }
}
