/*
 * Defines a per-project lookup entry with a required code and description, and change history
 * records the code.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;

using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;


namespace iSiMAN5.Data.Models.Lookuptables
{
	[Table("L_TrafficFrequency")]
	public class TrafficFrequency : LookuptableBase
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

		//history
		public override string GetHistoryValue()
		{
			// Returns the code rather than the description, so history shows the short key; it can
			// be null only while Code is still unset before validation.
			return Code;
		}

		public TrafficFrequency() : base() { }

		//map
		internal class Configuration : EntityTypeConfiguration<TrafficFrequency>
		{
			public Configuration()
			{
				this.Map(m =>
				{
					m.MapInheritedProperties();
				});

				this.HasRequired(e => e.Project)
					.WithMany(e => e.TrafficFrequency)
					.HasForeignKey(e => e.ProjectGuid);
			}
		}
	}
}
