/*
 * Routed event data for a mouse click on a feature cluster. It carries the layer id, the cluster's
 * index, the indices of its features, and the click as both a screen Point and a LatLng.
 */
using System.Collections.Generic;
using System.Windows;

using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.FeatureLayers.Events.Wpf
{
	public class FeatureClusterMouseClickRoutedEventArgs : RoutedEventArgs
	{
		public string LayerId { get; set; }

		public int FeatureClusterIndex { get; set; }

		public List<int> FeatureIndexList { get; set; }

		public Point Position { get; set; }

		public LatLng Location { get; set; }

		public FeatureClusterMouseClickRoutedEventArgs(string layerId, int featureClusterIndex, List<int> featureIndexList, Point position, LatLng location, RoutedEvent rEvt) : base(rEvt)
		{
			LayerId = layerId;
			FeatureClusterIndex = featureClusterIndex;
			Position = position;
			FeatureIndexList = featureIndexList;
			Location = location;
		}
	}
}
