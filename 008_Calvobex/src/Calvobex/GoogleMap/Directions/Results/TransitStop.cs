using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.Directions.Results
{
    /// <summary>
    /// 停車所・駅等
    /// </summary>
	public class TransitStop
	{
        /// <summary>
        /// 停車所名.
        /// </summary>
		public string Name { get; set; }

        /// <summary>
        /// 停車所の緯度経度
        /// </summary>
		public LatLng Location { get; set; }
	}
}
