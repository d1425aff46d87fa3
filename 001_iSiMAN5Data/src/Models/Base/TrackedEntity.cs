/*
 * Adds a last-change timestamp and a record state to every derived entity.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace iSiMAN5.Data.Models.Base
{

	public class TrackedEntity : BaseEntity
	{
		public DateTime LastChange
		{
			get; set;
		}

		public RecordStates RecordState
		{
			get; set;
		}
	}
}//ns
