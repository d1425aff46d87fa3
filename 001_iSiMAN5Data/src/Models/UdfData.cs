/*
 * Holds user-defined field values in one table, where a Type column picks item data (0) or level
 * data (1).
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using iSiMAN5.Data.Models.Base;

namespace iSiMAN5.Data.Models
{
	[Table("D_UdfData")]
	public class UdfData : TrackedEntity
	{
		/// <summary>Table and column names that the raw SQL of QueriesBase and its subclasses is built from.</summary>
		public const string TABLE_NAME = "D_UdfData";
		public const string DEF_LastChange = nameof(LastChange);
		public const string DEF_RecordState = nameof(RecordState);
		public const string DEF_UdfSettingsGuid = nameof(InventoryItemUdfData.UdfSettingsGuid);

		#region props
		public string Value { get; set; }

		#endregion
		internal class Configuration : EntityTypeConfiguration<UdfData>
		{
			public Configuration()
			{
				Map<InventoryItemUdfData>(m => m.Requires("Type").HasValue((int)UdfDataTypes.ProjectUdf));
				Map<LevelUdfData>(m => m.Requires("Type").HasValue((int)UdfDataTypes.LevelUdf));
			}
		}

		/// <summary>
		/// Members take the implicit values 0 and 1 that are written to the Type column, so
		/// reordering them changes the meaning of stored rows.
		/// </summary>
		public enum UdfDataTypes
		{
			ProjectUdf,
			LevelUdf
		}
	}
}
