/*
 * WPF routed event data carrying a map bounds value; the RoutedEvent passed in goes to the
 * RoutedEventArgs base constructor.
 */
using System.Windows;

namespace Calvobex.GoogleMap.Events.Wpf
{
	public class MapBoundsChangedRoutedEventArgs : RoutedEventArgs
	{
		public Calvobex.GoogleMap.GeoData.LatLngBounds MapBounds
		{
			get;
			set;
		}

		public MapBoundsChangedRoutedEventArgs(Calvobex.GoogleMap.GeoData.LatLngBounds mapBounds, RoutedEvent rEvt) : base(rEvt)
		{
			MapBounds = mapBounds;
		}
	}
}
