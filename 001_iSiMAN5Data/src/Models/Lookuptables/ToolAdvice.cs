/*
 * Defines a per-project lookup entry that holds only a required description, which also serves as
 * its change-history value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;

using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;


namespace iSiMAN5.Data.Models.Lookuptables
{
	[Table("L_ToolAdvice")]
	public class ToolAdvice : LookuptableBase
	{
		/// <summary>
		/// Required makes the column non-nullable, and Entity Framework validation rejects null or
		/// empty text on save.
		/// </summary>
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

		public ToolAdvice() : base() { }

		//map
		internal class Configuration : EntityTypeConfiguration<ToolAdvice>
		{
			public Configuration()
			{
				this.Map(m =>
				{
					m.MapInheritedProperties();
				});

				this.HasRequired(e => e.Project)
					.WithMany(e => e.ToolAdvice)
					.HasForeignKey(e => e.ProjectGuid);
			}
		}
	}
}
