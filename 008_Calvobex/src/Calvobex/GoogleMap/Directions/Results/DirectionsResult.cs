using System.Collections.Generic;

namespace Calvobex.GoogleMap.Directions.Results
{
    /// <summary>
    /// 経路検索結果の表現
    /// </summary>
	public class DirectionsResult
	{
        /// <summary>
        /// リバースジオコードされた経由地.
        /// </summary>
		public List<DirectionsGeocodedWaypoint> GeocodedWaypointsCollection { get; set; }

        /// <summary>
        /// 経路検索で得られた経路
        /// </summary>
		public List<DirectionsRoute> RouteCollection { get; set; }
	}
}
