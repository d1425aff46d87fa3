/*
 * WPF routed event data for map initialization, holding the center, integer zoom level and bounds,
 * while the routed event identity is passed to the RoutedEventArgs base constructor.
 */
using System.Windows;

namespace Calvobex.GoogleMap.Events.Wpf
{
	public class MapInitializedRoutedEventArgs : RoutedEventArgs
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

		public MapInitializedRoutedEventArgs(Calvobex.GoogleMap.GeoData.LatLng mapCenter, int mapZoom, Calvobex.GoogleMap.GeoData.LatLngBounds mapBounds, RoutedEvent rEvt) : base(rEvt)
		{
			MapCenter = mapCenter;
			MapZoom = mapZoom;
			MapBounds = mapBounds;
		}
	}
}
