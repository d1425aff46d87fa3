/*
 * WPF routed event data for a mouse click, using a System.Windows.Point with double coordinates
 * for position, plus a geographic location, the reported button and the routed event.
 */
using System.Windows;

namespace Calvobex.GoogleMap.Events.Wpf
{
	public class MapMouseClickRoutedEventArgs : RoutedEventArgs
	{
		public Point Position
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

		public MapMouseClickRoutedEventArgs(Point point, Calvobex.GoogleMap.GeoData.LatLng latLng, MouseButtonOption button, RoutedEvent rEvt) : base(rEvt)
		{
			Position = point;
			Location = latLng;
			Button = button;
		}
	}
}
