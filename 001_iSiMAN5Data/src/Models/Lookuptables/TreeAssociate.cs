/*
 * Defines a per-project TreeAssociate entry with a required code and description, kept in its own
 * table.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;

using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;


namespace iSiMAN5.Data.Models.Lookuptables
{
	[Table("L_TreeAssociate")]
	public class TreeAssociate : LookuptableBase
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
			return Code;
		}

		public TreeAssociate() : base() { }

		//map
		internal class Configuration : EntityTypeConfiguration<TreeAssociate>
		{
			public Configuration()
			{
				this.Map(m =>
				{
					m.MapInheritedProperties();
				});

				// Because the relationship is required, an entry cannot be saved without a
				// ProjectGuid that matches a project; the project exposes these entries as its
				// TreeAssociate collection.
				this.HasRequired(e => e.Project)
					.WithMany(e => e.TreeAssociate)
					.HasForeignKey(e => e.ProjectGuid);
			}
		}
	}
}
