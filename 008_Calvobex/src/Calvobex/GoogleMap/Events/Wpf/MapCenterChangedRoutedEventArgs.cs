/*
 * WPF routed event data carrying a map center; the RoutedEvent passed in goes to the
 * RoutedEventArgs base constructor.
 */
using System.Windows;

namespace Calvobex.GoogleMap.Events.Wpf
{
	public class MapCenterChangedRoutedEventArgs : RoutedEventArgs
	{
		public Calvobex.GoogleMap.GeoData.LatLng MapCenter
		{
			get;
			set;
		}

		public MapCenterChangedRoutedEventArgs(Calvobex.GoogleMap.GeoData.LatLng mapCenter, RoutedEvent rEvt) : base(rEvt)
		{
			MapCenter = mapCenter;
		}
	}
}
