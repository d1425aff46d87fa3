using System.Collections.Generic;
using Calvobex.GoogleMap.DisplaySettings;

namespace Calvobex.GoogleMap.Directions.Results
{
    /// <summary>
    /// 1つのトランジットラインの表現
    /// </summary>
	public class TransitLine
	{
        /// <summary>
        /// トランジットラインの名称.
        /// </summary>
		public string Name { get; set; }

        /// <summary>
        /// トランジットラインの略称.
        /// </summary>
		public string ShortName { get; set; }

		public List<TransitAgency> TransitAgencyCollection { get; set; }

        /// <summary>
        /// トランジットラインのURL.
        /// </summary>
		public string Url { get; set; }

        /// <summary>
        /// アイコン画像のURL.
        /// </summary>
		public string Icon { get; set; }

        /// <summary>
        /// トランジットラインのカラー.
        /// </summary>
		public Color Color { get; set; }

        /// <summary>
        /// トランジットライン表示のテキストのカラー.
        /// </summary>
		public Color TextColor { get; set; }

		public TransitVehicle Vehicle { get; set; }
	}
}
