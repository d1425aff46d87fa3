/*
 * Event data reporting a map center, stored exactly as passed to the constructor.
 */
using System;

namespace Calvobex.GoogleMap.Events.WindowsForms
{
	public class MapCenterChangedEventArgs : EventArgs
	{
		public Calvobex.GoogleMap.GeoData.LatLng MapCenter
		{
			get;
			set;
		}

		public MapCenterChangedEventArgs(Calvobex.GoogleMap.GeoData.LatLng mapCenter)
		{
			MapCenter = mapCenter;
		}
	}
}
