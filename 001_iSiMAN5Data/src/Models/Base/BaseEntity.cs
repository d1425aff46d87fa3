/*
 * Gives each entity a Guid key assigned at construction, a delete marker that is never stored, and
 * an empty pre-delete hook.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using iSiMAN5.Data.Repositories;


namespace iSiMAN5.Data.Models.Base
{
    public class BaseEntity
    {
        [NotMapped]
        public bool ToDelete { get; set; }

		internal virtual void BeforeDelete(IRepository repository, RecordStates state)
		{
		}

        [Key]
        public Guid Guid { get; set; } = Guid.NewGuid();
    }
} //ns
