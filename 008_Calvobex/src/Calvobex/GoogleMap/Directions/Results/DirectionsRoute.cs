using System.Collections.Generic;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.Directions.Results
{
    /// <summary>
    /// 始点、終点を経由した経路の表現
    /// </summary>
    public class DirectionsRoute
    {
        /// <summary>
        /// 表示範囲
        /// </summary>
        public LatLngBounds Bounds { get; set; }

        /// <summary>
        /// 著作権情報
        /// </summary>
        public string Copyrights { get; set; }

        /// <summary>
        /// 運賃
        /// </summary>
        public TransitFare Fare { get; set; }

        public List<DirectionsLeg> LegCollection { get; set; }

        /// <summary>
        /// 領域のポリラインの近似点群.
        /// </summary>
        public List<LatLng> OverviewPathCollection { get; set; }

        /// <summary>
        /// Overviewのエンコード文字列
        /// </summary>
        public string OverviewPolyline { get; set; }

        /// <summary>
        /// 警告.
        /// </summary>
        public List<string> WarningCollection { get; set; }

        public List<int> WaypointOrderCollection { get; set; }
    }
}
