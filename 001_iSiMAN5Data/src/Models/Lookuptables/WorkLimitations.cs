/*
 * Defines a per-project lookup entry that holds only a required description, which doubles as its
 * change-history text.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;

using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;


namespace iSiMAN5.Data.Models.Lookuptables
{
	[Table("L_WorkLimitations")]
	public class WorkLimitations : LookuptableBase
	{
		[Required]
		public string Description
		{
			get; set;
		}

		//history
		public override string GetHistoryValue()
		{
			return Description;
		}

		/// <summary>
		/// The parameterless constructor lets Entity Framework create instances when it loads rows;
		/// the base class assigns a new Guid, which the loaded values then overwrite.
		/// </summary>
		public WorkLimitations() : base() { }

		//map
		internal class Configuration : EntityTypeConfiguration<WorkLimitations>
		{
			public Configuration()
			{
				this.Map(m =>
				{
					m.MapInheritedProperties();
				});

				this.HasRequired(e => e.Project)
					.WithMany(e => e.WorkLimitations)
					.HasForeignKey(e => e.ProjectGuid);
			}
		}
	}
}
