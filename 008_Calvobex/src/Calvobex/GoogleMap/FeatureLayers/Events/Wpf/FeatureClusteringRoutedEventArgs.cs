/*
 * Routed event data naming the layer that a clustering event concerns.
 */
using System.Windows;

namespace Calvobex.GoogleMap.FeatureLayers.Events.Wpf
{
	public class FeatureClusteringRoutedEventArgs : RoutedEventArgs
	{
		public string LayerId { get; set; }

		public FeatureClusteringRoutedEventArgs(string layerId, RoutedEvent rEvt) : base(rEvt)
		{
			LayerId = layerId;
		}
	}
}
