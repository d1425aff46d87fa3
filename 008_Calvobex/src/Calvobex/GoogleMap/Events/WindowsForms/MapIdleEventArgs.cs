/*
 * Event data for a map idle notification, carrying the map center, integer zoom level and bounds
 * so a handler gets all three from a single event.
 */
using System;

namespace Calvobex.GoogleMap.Events.WindowsForms
{
	public class MapIdleEventArgs : EventArgs
	{
		public Calvobex.GoogleMap.GeoData.LatLng MapCenter
		{
			get;
			set;
		}

		public int MapZoom
		{
			get;
			set;
		}

		public Calvobex.GoogleMap.GeoData.LatLngBounds MapBounds
		{
			get;
			set;
		}

		public MapIdleEventArgs(Calvobex.GoogleMap.GeoData.LatLng mapCenter, int mapZoom, Calvobex.GoogleMap.GeoData.LatLngBounds mapBounds)
		{
			MapCenter = mapCenter;
			MapZoom = mapZoom;
			MapBounds = mapBounds;
		}
	}
}
