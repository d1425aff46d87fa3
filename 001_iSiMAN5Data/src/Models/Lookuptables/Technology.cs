/*
 * Defines a per-project coded technique entry with short and long descriptions and an optional
 * cost. Flags mark whether it applies to trees, tree groups, shrubs or shrub groups, and further
 * flags mark favorite and auto-archive.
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
	[Table("L_Technology")]
	public class Technology : LookuptableBase
	{
		[Required]
		public string Code
		{
			get; set;
		}

		[Required]
		public string ShortDescription
		{
			get; set;
		}

		[Required]
		public string LongDescription
		{
			get; set;
		}

		/// <summary>
		/// Nullable, so an entry may have no cost; a missing cost is stored as NULL rather than
		/// zero.
		/// </summary>
		public decimal? Cost
		{
			get; set;
		}

		public Boolean ForTree
		{
			get; set;
		}

		public Boolean ForTreeGroup
		{
			get; set;
		}

		public Boolean ForShrub
		{
			get; set;
		}

		public Boolean ForShrubGroup
		{
			get; set;
		}

		public Boolean IsFavorite
		{
			get; set;
		}

		public Boolean AutoArchive
		{
			get; set;
		}

		public Int32? BrinonorId
		{
			get; set;
		}

		//history
		public override string GetHistoryValue()
		{
			return Code;
		}

		public Technology() : base() { }

		//map
		internal class Configuration : EntityTypeConfiguration<Technology>
		{
			public Configuration()
			{
				this.Map(m =>
				{
					m.MapInheritedProperties();
				});

				// Every entry must reference a project through ProjectGuid, and the project lists
				// these entries in its Technology collection.
				this.HasRequired(e => e.Project)
					.WithMany(e => e.Technology)
					.HasForeignKey(e => e.ProjectGuid);
			}
		}
	}
}
