/*
 * Project lookup list pairing a numeric damage code with a description, mapped to its own table
 * with inherited columns under a required project.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models.Lookuptables
{
	[Table("L_DamageDegree")]
	public class DamageDegree : LookuptableBase
	{
		[Required]
		public int Code { get; set; }
		[Required]
		public string Description { get; set; }

		/// <summary>
		/// History stores only the code, so a code of 3 is recorded as "3" and the description is
		/// left out.
		/// </summary>
		public override string GetHistoryValue()
		{
			return Code.ToString();
		}

		internal class Configuration : EntityTypeConfiguration<DamageDegree>
		{
			public Configuration()
			{
				Map(m =>
				{
					m.MapInheritedProperties();
				});
				HasRequired(e => e.Project)
					.WithMany(e => e.DamageDegree)
					.HasForeignKey(e => e.ProjectGuid);
			}
		}
	}
}
