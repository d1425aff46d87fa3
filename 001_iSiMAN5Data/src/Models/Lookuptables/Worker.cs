/*
 * Project lookup list of worker names, mapped to its own table with the inherited base columns and
 * owned by a required project.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models.Lookuptables
{
	[Table("L_Worker")]
	public class Worker : LookuptableBase
	{
		#region props
		[Required]
		public string Name { get; set; }
		#endregion

		/// <summary>
		/// History shows the worker by name.
		/// </summary>
		public override string GetHistoryValue()
		{
			return Name;
		}

		internal class Configuration : EntityTypeConfiguration<Worker>
		{
			public Configuration()
			{
				Map(m => 
				{
					m.MapInheritedProperties();
				});
				HasRequired(e => e.Project)
					.WithMany(e => e.Worker)
					.HasForeignKey(e => e.ProjectGuid);
			}
		}
	}
}
