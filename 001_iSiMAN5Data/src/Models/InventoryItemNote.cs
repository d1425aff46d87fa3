/*
 * Stores a free-text note about one named property of an inventory item; the link to the item is
 * configured in InventoryItem's Configuration.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Interfaces;

namespace iSiMAN5.Data.Models
{
	[Table("D_InventoryItemNote")]
	public class InventoryItemNote : TrackedEntity, IInventoryItemHistoryMember
	{
		#region props

		[NotMapped]
		public EntityType EntityType
		{
			get { return EntityType.InventoryItemNote; }
		}

		public Guid InventoryItemGuid { get; set; }
		/// <summary>
		/// Names the item property the note belongs to, so it cannot be null.
		/// </summary>
		[Required]
		public string PropertyName { get; set; }
		public string Note { get; set; }
		#endregion
		public virtual InventoryItem InventoryItem { get; set; }
	}
}
