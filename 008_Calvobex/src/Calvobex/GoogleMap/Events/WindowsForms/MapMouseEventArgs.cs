/*
 * Event data for a mouse event on the map without button information, pairing a System.Drawing
 * point with a geographic location.
 */
using System;
using System.Drawing;

namespace Calvobex.GoogleMap.Events.WindowsForms
{
	public class MapMouseEventArgs : EventArgs
	{
		public System.Drawing.Point Position
		{
			get;
			set;
		}

		public Calvobex.GoogleMap.GeoData.LatLng Location
		{
			get;
			set;
		}

		public MapMouseEventArgs(System.Drawing.Point point, Calvobex.GoogleMap.GeoData.LatLng latLng)
		{
			Position = point;
			Location = latLng;
		}
	}
}
