using System.Collections.Generic;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.Directions.Results
{
    /// <summary>
    /// DirectionsRequestで指定された始点と終点間の経路のある区分の表現
    /// </summary>
	public class DirectionsLeg
	{
        /// <summary>
        /// リーグ到着時刻
        /// </summary>
		public DirectionsDateTime ArrivalTime { get; set; }

        /// <summary>
        /// リーグ出発時刻
        /// </summary>
		public DirectionsDateTime DepartureTime { get; set; }

        /// <summary>
        /// 距離（メートル）
        /// </summary>
		public Distance Distance { get; set; }

        /// <summary>
        /// 所要時間
        /// </summary>
		public Duration Duration { get; set; }

        /// <summary>
        /// 交通状況を考慮した所要時間.
        /// </summary>
		public Duration DurationInTraffic { get; set; }

        /// <summary>
        /// 終点の住所.
        /// </summary>
		public string EndAddress { get; set; }

        /// <summary>
        /// 終点の緯度経度.
        /// </summary>
		public LatLng EndLocation { get; set; }

        /// <summary>
        /// 始点の住所.
        /// </summary>
		public string StartAddress { get; set; }

        /// <summary>
        /// 始点の緯度経度.
        /// </summary>
		public LatLng StartLocation { get; set; }

		public List<DirectionsStep> StepCollection { get; set; }

        /// <summary>
        /// 経由地.
        /// </summary>
		public List<LatLng> ViaWayPointCollection { get; set; }
    }
}
