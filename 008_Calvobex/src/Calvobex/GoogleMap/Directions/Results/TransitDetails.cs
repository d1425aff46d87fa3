namespace Calvobex.GoogleMap.Directions.Results
{
    /// <summary>
    /// トランジットの詳細
    /// </summary>
	public class TransitDetails
	{
        /// <summary>
        /// 到着/降車の表現.
        /// </summary>
		public TransitStop ArrivalStop { get; set; }

        /// <summary>
        /// 出発/乗車の表現.
        /// </summary>
		public TransitStop DepartureStop { get; set; }

        /// <summary>
        /// 電車等の到着時間
        /// </summary>
		public DirectionsDateTime ArrivalTime { get; set; }

        /// <summary>
        /// 電車等の出発時間
        /// </summary>
		public DirectionsDateTime DepartureTime { get; set; }

        /// <summary>
        /// 列車等の行き先
        /// </summary>
		public string HeadSign { get; set; }

        /// <summary>
        /// 運行間隔（秒）
        /// </summary>
		public int? HeadWay { get; set; }

        /// <summary>
        /// トランジットラインの表現
        /// </summary>
		public TransitLine Line { get; set; }

        /// <summary>
        /// 停車数.
        /// </summary>
		public int? NumberOfStops { get; set; }
	}
}
