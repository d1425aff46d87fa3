/*
 * Defines a per-project coded surface-sealing entry with a description and an optional BrinonorId. It
 * is stored in its own table, and change history records its code.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;

using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;


namespace iSiMAN5.Data.Models.Lookuptables
{
	[Table("L_SurfaceSealing")]
	public class SurfaceSealing : LookuptableBase
	{
		[Required]
		public string Code
		{
			get; set;
		}

		[Required]
		public string Description
		{
			get; set;
		}

		public Int32? BrinonorId
		{
			get; set;
		}

		//history
		public override string GetHistoryValue()
		{
			return Code;
		}

		public SurfaceSealing() : base() { }

		//map
		internal class Configuration : EntityTypeConfiguration<SurfaceSealing>
		{
			public Configuration()
			{
				// Copies the base columns (Guid, ProjectGuid, LastChange, RecordState) into
				// L_SurfaceSealing, so each lookup type gets a complete table of its own.
				this.Map(m =>
				{
					m.MapInheritedProperties();
				});

				this.HasRequired(e => e.Project)
					.WithMany(e => e.SurfaceSealing)
					.HasForeignKey(e => e.ProjectGuid);
			}
		}
	}
}
