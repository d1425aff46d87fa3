using System.Collections.Generic;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.Directions.Results
{
    /// <summary>
    /// リーグ中の区分の表現
    /// </summary>
	public class DirectionsStep
	{
        /// <summary>
        /// 区分の距離（メートル）
        /// </summary>
		public Distance Distance { get; set; }

        /// <summary>
        /// 区分の所要時間
        /// </summary>
		public Duration Duration { get; set; }

        /// <summary>
        /// 区分終点の緯度経度
        /// </summary>
		public LatLng EndLocation { get; set; }

        /// <summary>
        /// 区分のインストラクション
        /// </summary>
		public string Instructions { get; set; }

        /// <summary>
        /// ポリラインの経路.
        /// </summary>
		public List<LatLng> Path { get; set; }

        /// <summary>
        /// 区分始点の緯度経度
        /// </summary>
		public LatLng StartLocation { get; set; }

		public List<DirectionsStep> StepCollection { get; set; }

        /// <summary>
        /// トランジット時の詳細
        /// </summary>
		public TransitDetails Transit { get; set; }

        /// <summary>
        /// 移動手段.
        /// </summary>
		public TravelModeOption? TravelMode { get; set; }
	}
}
