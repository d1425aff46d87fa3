/*
 * Defines a per-project plant species entry with required botanical and localized names and an
 * optional BrinonorId. Flags mark the item kinds it applies to (tree, tree group, shrub, shrub group),
 * and further flags mark conifer and favorite.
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
	[Table("L_PlantSpecies")]
	public class PlantSpecies : LookuptableBase
	{
		[Required]
		public string BotanicalName
		{
			get; set;
		}

		[Required]
		public string LocalizedName
		{
			get; set;
		}

		/// <summary>
		/// The four For flags are independent booleans, so one species may apply to several item
		/// kinds or to none.
		/// </summary>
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

		public Boolean IsConifer
		{
			get; set;
		}

		public Boolean IsFavorite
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
			// History records the botanical name rather than the localized name.
			return BotanicalName;
		}

		public PlantSpecies() : base() { }

		//map
		internal class Configuration : EntityTypeConfiguration<PlantSpecies>
		{
			public Configuration()
			{
				this.Map(m =>
				{
					m.MapInheritedProperties();
				});

				this.HasRequired(e => e.Project)
					.WithMany(e => e.PlantSpecies)
					.HasForeignKey(e => e.ProjectGuid);
			}
		}
	}
}
