using System.Collections.Generic;

namespace Calvobex.GoogleMap.Directions.Results
{
    /// <summary>
    /// ジオコード(リバースジオコード)された経由地の表現
    /// </summary>
	public class DirectionsGeocodedWaypoint
	{
        /// <summary>
        /// 完全一致しない時.
        /// </summary>
		public bool? PartialMatch { get; set; }

        /// <summary>
        /// この場所のユニークなオブジェクト.
        /// </summary>
		public string PlaceId { get; set; }

        /// <summary>
        /// ジオコード結果のタイプ
        /// </summary>
		public List<string> TypeCollection { get; set; }

        /// <summary>
        /// 既定値で初期化します.
        /// </summary>
		public DirectionsGeocodedWaypoint()
		{
			PartialMatch = null;
			PlaceId = null;
			TypeCollection = null;
		}
	}
}
