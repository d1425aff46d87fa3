/*
 * WPF routed event data carrying an integer zoom level and the routed event identity.
 */
using System.Windows;

namespace Calvobex.GoogleMap.Events.Wpf
{
	public class MapZoomChangedRoutedEventArgs : RoutedEventArgs
	{
		public int Zoom
		{
			get;
			set;
		}

		public MapZoomChangedRoutedEventArgs(int zoom, RoutedEvent rEvt) : base(rEvt)
		{
			Zoom = zoom;
		}
	}
}
