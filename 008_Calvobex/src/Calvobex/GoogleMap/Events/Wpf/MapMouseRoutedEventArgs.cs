/*
 * WPF routed event data for a mouse event without button information, holding a
 * System.Windows.Point position and a geographic location.
 */
using System.Windows;

namespace Calvobex.GoogleMap.Events.Wpf
{
	public class MapMouseRoutedEventArgs : RoutedEventArgs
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

		public MapMouseRoutedEventArgs(Point point, Calvobex.GoogleMap.GeoData.LatLng latLng, RoutedEvent rEvt) : base(rEvt)
		{
			Position = point;
			Location = latLng;
		}
	}
}
