namespace Calvobex.GoogleMap.Directions.Results
{
    /// <summary>
    /// トランジットライン用の車両の表現
    /// </summary>
	public class TransitVehicle
	{
        /// <summary>
        /// 車両の名称.
        /// </summary>
		public string Name { get; set; }

        /// <summary>
        /// 車両の種類.
        /// </summary>
		public VehicleTypeOption? Type { get; set; }

        /// <summary>
        /// 車両アイコン画像のURL
        /// </summary>
		public string Icon { get; set; }

        /// <summary>
        /// ローカルリダイレクトされた車両のアイコン画像の場所.
        /// </summary>
		public string LocalIcon { get; set; }
	}
}
