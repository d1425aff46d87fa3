/*
 * Project lookup list of pathogen directions, each a text code with a description, in its own
 * table with inherited columns under a required project.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models.Lookuptables
{
	[Table("L_PathogenDirection")]
	public class PathogenDirection : LookuptableBase
	{
		[Required]
		public string Code { get; set; }
		[Required]
		public string Description { get; set; }

		/// <summary>
		/// History stores the short code rather than the description.
		/// </summary>
		public override string GetHistoryValue()
		{
			return Code;
		}

		internal class Configuration : EntityTypeConfiguration<PathogenDirection>
		{
			public Configuration()
			{
				Map(m =>
				{
					m.MapInheritedProperties();
				});
				HasRequired(e => e.Project)
					.WithMany(e => e.PathogenDirection)
					.HasForeignKey(e => e.ProjectGuid);
			}
		}
	}
}
