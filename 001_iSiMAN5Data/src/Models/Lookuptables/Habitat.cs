/*
 * Project lookup list of habitat descriptions that inventory items may optionally reference, kept
 * in its own table with inherited columns under a required project.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models.Lookuptables
{
	[Table("L_Habitat")]
	public class Habitat : LookuptableBase
	{
		[Required]
		public string Description { get; set; }

		/// <summary>
		/// History records the description text.
		/// </summary>
		public override string GetHistoryValue()
		{
			return Description;
		}

		internal class Configuration : EntityTypeConfiguration<Habitat>
		{
			public Configuration()
			{
				Map(m =>
				{
					m.MapInheritedProperties();
				});
				HasRequired(e => e.Project)
					.WithMany(e => e.Habitat)
					.HasForeignKey(e => e.ProjectGuid);
			}
		}
	}
}
