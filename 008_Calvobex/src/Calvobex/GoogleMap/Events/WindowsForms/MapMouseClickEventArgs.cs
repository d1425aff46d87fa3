/*
 * Event data for a mouse click on the map, pairing a System.Drawing pixel point with a geographic
 * location and the mouse button that was reported.
 */
using System;
using System.Drawing;

namespace Calvobex.GoogleMap.Events.WindowsForms
{
	public class MapMouseClickEventArgs : EventArgs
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

		public MouseButtonOption Button
		{
			get;
			set;
		}

		public MapMouseClickEventArgs(System.Drawing.Point point, Calvobex.GoogleMap.GeoData.LatLng latLng, MouseButtonOption button)
		{
			Position = point;
			Location = latLng;
			Button = button;
		}
	}
}
