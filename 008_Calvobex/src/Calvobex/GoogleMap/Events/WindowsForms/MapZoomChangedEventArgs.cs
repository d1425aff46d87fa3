/*
 * Event data carrying an integer zoom level, stored exactly as given.
 */
using System;

namespace Calvobex.GoogleMap.Events.WindowsForms
{
	public class MapZoomChangedEventArgs : EventArgs
	{
		public int Zoom
		{
			get;
			set;
		}

		public MapZoomChangedEventArgs(int zoom)
		{
			Zoom = zoom;
		}
	}
}
