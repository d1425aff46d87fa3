/*
 * Project lookup list of descriptions for codominants, stored in its own table with the inherited
 * base columns and tied to a required project through ProjectGuid.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models.Lookuptables
{
	[Table("L_CodominantsDescription")]
	public class CodominantsDescription : LookuptableBase
	{
		[Required]
		public string Description { get; set; }

		/// <summary>
		/// History records the description text itself.
		/// </summary>
		public override string GetHistoryValue()
		{
			return Description;
		}

		internal class Configuration : EntityTypeConfiguration<CodominantsDescription>
		{
			public Configuration()
			{
				Map(m =>
				{
					m.MapInheritedProperties();
				});
				HasRequired(e => e.Project)
					.WithMany(e => e.CodominantsDescription)
					.HasForeignKey(e => e.ProjectGuid);
			}

		}
	}
}
