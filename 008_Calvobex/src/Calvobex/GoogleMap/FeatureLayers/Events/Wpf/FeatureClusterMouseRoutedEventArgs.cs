/*
 * Carries the same data as the click arguments (layer id, cluster index, feature indices, screen
 * Point and LatLng) for other mouse events on a feature cluster.
 */
using System.Collections.Generic;
using System.Windows;

using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.FeatureLayers.Events.Wpf
{
	public class FeatureClusterMouseRoutedEventArgs : RoutedEventArgs
	{
		public string LayerId { get; set; }

		public int FeatureClusterIndex { get; set; }

		/// <summary>
		/// Holds the list reference the caller passed, so the handler and the caller share one
		/// list.
		/// </summary>
		public List<int> FeatureIndexList { get; set; }

		public Point Position { get; set; }

		public LatLng Location { get; set; }

		public FeatureClusterMouseRoutedEventArgs(string layerId, int featureClusterIndex, List<int> featureIndexList, Point position, LatLng location, RoutedEvent rEvt) : base(rEvt)
		{
			LayerId = layerId;
			FeatureClusterIndex = featureClusterIndex;
			Position = position;
			FeatureIndexList = featureIndexList;
			Location = location;
		}
	}
}
