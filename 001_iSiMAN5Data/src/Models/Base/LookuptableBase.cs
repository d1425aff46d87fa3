/*
 * Supplies every lookup entry with its owning project and requires each subclass to provide a
 * change-history string.
 */
using System;

using iSiMAN5.Data.Models.Interfaces;
using iSiMAN5.Data.Models.Base;


namespace iSiMAN5.Data.Models.Base
{

	public abstract class LookuptableBase : TrackedEntity, IInventoryItemHistoryLookup
	{
		public Guid ProjectGuid
		{
			get; set;
		}

		public Project Project
		{
			get; set;
		}

		//history
		public abstract string GetHistoryValue();

	}
}
