/*
 * Event data reporting a map bounds value, stored exactly as passed to the constructor.
 */
using System;

namespace Calvobex.GoogleMap.Events.WindowsForms
{
	public class MapBoundsChangedEventArgs : EventArgs
	{
		public Calvobex.GoogleMap.GeoData.LatLngBounds MapBounds
		{
			get;
			set;
		}

		public MapBoundsChangedEventArgs(Calvobex.GoogleMap.GeoData.LatLngBounds mapBounds)
		{
			MapBounds = mapBounds;
		}
	}
}
