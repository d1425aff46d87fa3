/*
 * Base entity for all inventory items, kept in one table where a Type column picks the subclass: 0
 * tree, 1 tree group, 2 shrub, 3 shrub group. Each item belongs to a project and a level, may
 * point to optional lookup values, and owns notes, custom field values, works and attachments.
 * Collections start empty so a new item can be filled before saving. None of the child
 * relationships cascade on delete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.Data.Models.Base;
using System.Data.Entity.ModelConfiguration;

namespace iSiMAN5.Data.Models
{
	[Table("D_InventoryItem")]
	public class InventoryItem : TrackedEntity
	{
		/// <summary>Table and column names that the raw SQL of QueriesBase and its subclasses is built from.</summary>
		public const string TABLE_NAME = "D_InventoryItem";
		public const string DEF_Guid = nameof(Guid);
		public const string DEF_InspectionDate = nameof(InspectionDate);
		public const string DEF_LastChange = nameof(LastChange);
		public const string DEF_LevelGuid = nameof(LevelGuid);
		public const string DEF_Number = nameof(Number);
		public const string DEF_ProjectGuid = nameof(ProjectGuid);
		public const string DEF_RecordState = nameof(RecordState);
		public const string DEF_StemDiam1 = nameof(Tree.StemDiam1);
		public const string DEF_StemDiam2 = nameof(Tree.StemDiam2);
		public const string DEF_StemDiam3 = nameof(Tree.StemDiam3);

		public InventoryItem()
		{
			InventoryItemNotes = new HashSet<InventoryItemNote>();
			UdfData = new HashSet<InventoryItemUdfData>();
			Works = new HashSet<Work>();
			Attachments = new HashSet<InventoryItemAttachment>();
		}

		#region props

		/// <summary>
		/// Not stored; the database column also named Type is the discriminator set by the subclass
		/// mapping below, not by this property.
		/// </summary>
		[NotMapped]
		public virtual InventoryItemTypes Type
		{
			get;
		}


		/// <summary>
		/// IsSingle and IsGroup split the four types into single plants and groups.
		/// </summary>
		[NotMapped]
		public bool IsSingle
		{
			get { return Type == InventoryItemTypes.Tree || Type == InventoryItemTypes.Shrub; }
		}

		[NotMapped]
		public bool IsGroup
		{
			get { return Type == InventoryItemTypes.TreeGroup || Type == InventoryItemTypes.ShrubGroup; }
		}
		
		public Guid ProjectGuid { get; set; }
		public Guid LevelGuid { get; set; }
		public Guid? AmenityValueGuid { get; set; }
		public Guid? HabitatGuid { get; set; }
		public Guid? HabitatValueGuid { get; set; }
		public Guid? InspectionCycleGuid { get; set; }
		[Required]
		public int Number { get; set; }
		public string Tag { get; set; }
		public decimal? Height { get; set; }
		public int? TotalResult { get; set; }
		public DateTime? InspectionDate { get; set; }
		public DateTime? FirstInspectionDate { get; set; }
		public string FellingDate { get; set; }
		public string Comments { get; set; }
		public string Inspector { get; set; }
		public string FirstInspector { get; set; }
		public int? Vigor { get; set; }
		public int? PlantingYear { get; set; }
		public int? Age { get; set; }
		public int? EcoValue { get; set; }
		public decimal? MoneyValue { get; set; }

		#endregion

		public virtual Project Project { get; set; }
		public virtual Level Level { get; set; }
		public virtual ICollection<InventoryItemNote> InventoryItemNotes { get; set; }
		public virtual ICollection<InventoryItemUdfData> UdfData { get; set; }
		public virtual ICollection<Work> Works { get; set; }
		public virtual ICollection<InventoryItemAttachment> Attachments { get; set; }
		public virtual AmenityValue AmenityValue { get; set; }
		public virtual Habitat Habitat { get; set; }
		public virtual HabitatValue HabitatValue { get; set; }
		public virtual InspectionCycle InspectionCycle { get; set; }

		internal class Configuration : EntityTypeConfiguration<InventoryItem>
		{
			public Configuration()
			{
				// These discriminator numbers are written into stored rows, so changing them would
				// make existing rows load as a different subclass.
				Map<Tree>(m => m.Requires("Type").HasValue(0));
				Map<TreeGroup>(m => m.Requires("Type").HasValue(1));
				Map<Shrub>(m => m.Requires("Type").HasValue(2));
				Map<ShrubGroup>(m => m.Requires("Type").HasValue(3));

				// Each child carries InventoryItemGuid as a required foreign key, and cascade
				// delete is off for all four collections.
				HasMany(e => e.UdfData)
					.WithRequired(e => e.InventoryItem)
					.HasForeignKey(e => e.InventoryItemGuid)
					.WillCascadeOnDelete(false);

				HasMany(e => e.InventoryItemNotes)
					.WithRequired(e => e.InventoryItem)
					.HasForeignKey(e => e.InventoryItemGuid)
					.WillCascadeOnDelete(false);

				HasMany(e => e.Works)
					.WithRequired(e => e.InventoryItem)
					.HasForeignKey(e => e.InventoryItemGuid)
					.WillCascadeOnDelete(false);

				HasMany(e => e.Attachments)
					.WithRequired(e => e.InventoryItem)
					.HasForeignKey(e => e.InventoryItemGuid)
					.WillCascadeOnDelete(false);

				// Lookup links are optional and one-way: the lookup types get no collection
				// pointing back to the items.
				HasOptional(e => e.AmenityValue)
					.WithMany()
					.HasForeignKey(e => e.AmenityValueGuid);
				HasOptional(e => e.Habitat)
					.WithMany()
					.HasForeignKey(e => e.HabitatGuid);
				HasOptional(e => e.HabitatValue)
					.WithMany()
					.HasForeignKey(e => e.HabitatValueGuid);
				HasOptional(e => e.InspectionCycle)
					.WithMany()
					.HasForeignKey(e => e.InspectionCycleGuid);
			}
		}
	}
}
