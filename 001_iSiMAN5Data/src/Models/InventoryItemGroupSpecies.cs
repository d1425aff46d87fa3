/*
 * Links a group item to one plant species with an optional plant count, and reports itself as
 * InventoryItemGroupSpecies for item history.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;

namespace iSiMAN5.Data.Models
{
	[Table("D_InventoryItemGroupSpecies")]
	public class InventoryItemGroupSpecies : TrackedEntity, IInventoryItemHistoryMember
	{
		#region props

		[NotMapped]
		public EntityType EntityType
		{
			get { return EntityType.InventoryItemGroupSpecies; }
		}

		public Guid InventoryItemGuid { get; set; }
		public Guid PlantSpeciesGuid { get; set; }
		public int? Count { get; set; }
		public int? BrinonorId { get; set; }
		#endregion
		#region navigation props

		/// <summary>
		/// Required many-to-one link through PlantSpeciesGuid, configured below without a
		/// collection on PlantSpecies.
		/// </summary>
		public virtual PlantSpecies PlantSpecies { get; set; }
		/// <summary>
		/// Both group navigations are declared here, while this class's Configuration sets up only
		/// the species link.
		/// </summary>
		public virtual TreeGroup TreeGroup { get; set; }
		public virtual ShrubGroup ShrubGroup { get; set; }
		#endregion

		internal class Configuration : EntityTypeConfiguration<InventoryItemGroupSpecies>
		{
			public Configuration()
			{
				HasRequired(e => e.PlantSpecies)
					.WithMany()
					.HasForeignKey(e => e.PlantSpeciesGuid);
			}
		}
	}
}
