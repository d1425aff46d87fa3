/*
 * Defines a per-project tree-site entry with a required code, a required description and an
 * optional BrinonorId, and history records the code.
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
	[Table("L_TreeSite")]
	public class TreeSite : LookuptableBase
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

		/// <summary>
		/// Nullable, so entries without a BrinonorId are allowed and are stored as NULL.
		/// </summary>
		public Int32? BrinonorId
		{
			get; set;
		}

		//history
		public override string GetHistoryValue()
		{
			return Code;
		}

		public TreeSite() : base() { }

		//map
		internal class Configuration : EntityTypeConfiguration<TreeSite>
		{
			public Configuration()
			{
				// Maps the inherited properties into L_TreeSite itself instead of into a shared
				// base table.
				this.Map(m =>
				{
					m.MapInheritedProperties();
				});

				this.HasRequired(e => e.Project)
					.WithMany(e => e.TreeSite)
					.HasForeignKey(e => e.ProjectGuid);
			}
		}
	}
}
