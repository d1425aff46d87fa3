/*
 * Relays clustering and cluster mouse notifications for pin layers to this collection's event
 * subscribers. Begin notifications only raise an event. End notifications first look up the layer
 * by id, replace its whole cluster list with clusters deserialized from the JSON array, and then
 * raise the event, so handlers read the new list. Mouse notifications turn the screen values into
 * a System.Drawing.Point and the map values into a LatLng before raising the matching event, and
 * skip that work when nobody subscribes. Every event has this collection as sender and carries the
 * layer id.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.FeatureLayers.Collections;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;
using Calvobex.GoogleMap.Features.Clusters;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
	public sealed partial class FeatureLayerCollection : LayerCollection
	{
		/// <summary>
		/// Replaces the char pin layer's clusters rather than merging them. Clear runs before
		/// deserialization, so if deserialization throws, the layer is left with no clusters and no
		/// end event is raised.
		/// </summary>
		internal override void OnClusterableCharPinClusteringEnd(string layerId, string clusterArrayJson)
		{
			ClusterableCharPinLayer clusterableCharPinLayer = GetClusterableCharPinLayer(layerId);
			clusterableCharPinLayer.ClusterCollection.Clusters.Clear();
			// AddRange of an empty array leaves the list empty, and the end event still fires
			// afterwards.
			clusterableCharPinLayer.ClusterCollection.Clusters.AddRange(JsonHelper.Deserialize<Cluster[]>(clusterArrayJson));
			// Raised only after the list is refilled, so handlers see the new clusters rather than
			// the old ones.
			clusterableCharPinClusteringEndHandler?.Invoke(this, new FeatureClusteringEventArgs(layerId));
		}

		/// <summary>
		/// Same replace-then-notify steps for the dot pin layer, but the event raised afterwards is
		/// the reload handler.
		/// </summary>
		internal override void OnClusterableDotPinClusteringEnd(string layerId, string clusterArrayJson)
		{
			ClusterableDotPinLayer clusterableDotPinLayer = GetClusterableDotPinLayer(layerId);
			clusterableDotPinLayer.ClusterCollection.Clusters.Clear();
			clusterableDotPinLayer.ClusterCollection.Clusters.AddRange(JsonHelper.Deserialize<Cluster[]>(clusterArrayJson));
			clusteringDotReloadHandler?.Invoke(this, new FeatureClusteringEventArgs(layerId));
		}

		/// <summary>
		/// Same replace-then-notify steps for the icon pin layer, with its own end handler.
		/// </summary>
		internal override void OnClusterableIconPinClusteringEnd(string layerId, string clusterArrayJson)
		{
			ClusterableIconPinLayer clusterableIconPinLayer = GetClusterableIconPinLayer(layerId);
			clusterableIconPinLayer.ClusterCollection.Clusters.Clear();
			clusterableIconPinLayer.ClusterCollection.Clusters.AddRange(JsonHelper.Deserialize<Cluster[]>(clusterArrayJson));
			clusterableIconPinClusteringEndHandler?.Invoke(this, new FeatureClusteringEventArgs(layerId));
		}

		/// <summary>
		/// Raises the begin event only and leaves the cluster list untouched. For the char, dot and
		/// icon pin layers, the list keeps its old clusters until the matching …ClusteringEnd call
		/// replaces them.
		/// </summary>
		internal override void OnClusterableCharPinClusteringBegin(string layerId)
		{
			clusterableCharPinClusteringBeginHandler?.Invoke(this, new FeatureClusteringEventArgs(layerId));
		}

		internal override void OnClusterableDotPinClusteringBegin(string layerId)
		{
			clusterableDotPinClusteringBeginHandler?.Invoke(this, new FeatureClusteringEventArgs(layerId));
		}

		internal override void OnClusterableIconPinClusteringBegin(string layerId)
		{
			clusterableIconPinClusteringBeginHandler?.Invoke(this, new FeatureClusteringEventArgs(layerId));
		}

		/// <summary>
		/// Text pin variant of the begin notification, again with no change to any cluster list.
		/// </summary>
		internal override void OnClusterableTextPinClusteringBegin(string layerId)
		{
			clusterableTextPinClusteringBeginHandler?.Invoke(this, new FeatureClusteringEventArgs(layerId));
		}

		/// <summary>
		/// All …ClusterMouse… methods share this pattern with a different handler. The outer
		/// null check avoids building the Point and LatLng when there are no subscribers. The ?.
		/// re-reads the field, so the call is still skipped if the handler becomes null after the
		/// check.
		/// </summary>
		internal override void OnClusterableIconClusterMouseLeave(string layerId, int clusterNumber, List<int> indexes, double pointX, double pointY, double mapPointX, double mapPointY)
		{
			if (clusterMouseAtHandler != null)
			{
				// The (int) cast truncates toward zero: 120.9 and 45.2 become (120, 45), and -3.7
				// becomes -3.
				System.Drawing.Point point = new System.Drawing.Point((int)pointX, (int)pointY);
				// The map values go to LatLng in the order received, with mapPointX as the first
				// argument.
				LatLng latLng = new LatLng(mapPointX, mapPointY);
				clusterMouseAtHandler?.Invoke(this, new FeatureClusterMouseEventArgs(layerId, clusterNumber, indexes, point, latLng));
			}
		}

		/// <summary>
		/// Click variants build FeatureClusterMouseClickEventArgs, and the others build
		/// FeatureClusterMouseEventArgs from the same five values.
		/// </summary>
		internal override void OnClusterableCharPinClusterMouseClick(string layerId, int clusterNumber, List<int> indexes, double pointX, double pointY, double mapPointX, double mapPointY)
		{
			if (clusterableCharPinClusterMouseClickHandler != null)
			{
				System.Drawing.Point point = new System.Drawing.Point((int)pointX, (int)pointY);
				LatLng latLng = new LatLng(mapPointX, mapPointY);
				clusterableCharPinClusterMouseClickHandler?.Invoke(this, new FeatureClusterMouseClickEventArgs(layerId, clusterNumber, indexes, point, latLng));
			}
		}

		internal override void OnClusterableCharPinClusterMouseOver(string layerId, int clusterNumber, List<int> indexes, double pointX, double pointY, double mapPointX, double mapPointY)
		{
			if (clusterableCharPinClusterMouseOverHandler != null)
			{
				System.Drawing.Point point = new System.Drawing.Point((int)pointX, (int)pointY);
				LatLng latLng = new LatLng(mapPointX, mapPointY);
				clusterableCharPinClusterMouseOverHandler?.Invoke(this, new FeatureClusterMouseEventArgs(layerId, clusterNumber, indexes, point, latLng));
			}
		}

		internal override void OnClusterableCharPinClusterMouseLeave(string layerId, int clusterNumber, List<int> indexes, double pointX, double pointY, double mapPointX, double mapPointY)
		{
			if (clusterMouseLeaveHandler != null)
			{
				System.Drawing.Point point = new System.Drawing.Point((int)pointX, (int)pointY);
				LatLng latLng = new LatLng(mapPointX, mapPointY);
				clusterMouseLeaveHandler?.Invoke(this, new FeatureClusterMouseEventArgs(layerId, clusterNumber, indexes, point, latLng));
			}
		}

		/// <summary>
		/// A second click notification with its own handler, using the same click event args.
		/// </summary>
		internal override void OnClusterableDotPinClusterMouseClick(string layerId, int clusterNumber, List<int> indexes, double pointX, double pointY, double mapPointX, double mapPointY)
		{
			if (clusterableDotPinClusterMouseClickHandler != null)
			{
				System.Drawing.Point point = new System.Drawing.Point((int)pointX, (int)pointY);
				LatLng latLng = new LatLng(mapPointX, mapPointY);
				clusterableDotPinClusterMouseClickHandler?.Invoke(this, new FeatureClusterMouseClickEventArgs(layerId, clusterNumber, indexes, point, latLng));
			}
		}

		internal override void OnClusterableDotPinClusterMouseOver(string layerId, int clusterNumber, List<int> indexes, double pointX, double pointY, double mapPointX, double mapPointY)
		{
			if (clusterMouseDragHandler != null)
			{
				System.Drawing.Point point = new System.Drawing.Point((int)pointX, (int)pointY);
				LatLng latLng = new LatLng(mapPointX, mapPointY);
				clusterMouseDragHandler?.Invoke(this, new FeatureClusterMouseEventArgs(layerId, clusterNumber, indexes, point, latLng));
			}
		}

		internal override void OnClusterableDotPinClusterMouseLeave(string layerId, int clusterNumber, List<int> indexes, double pointX, double pointY, double mapPointX, double mapPointY)
		{
			if (clusterMouseHoverHandler != null)
			{
				System.Drawing.Point point = new System.Drawing.Point((int)pointX, (int)pointY);
				LatLng latLng = new LatLng(mapPointX, mapPointY);
				clusterMouseHoverHandler?.Invoke(this, new FeatureClusterMouseEventArgs(layerId, clusterNumber, indexes, point, latLng));
			}
		}

		/// <summary>
		/// A third click notification, again converting the coordinates only when a handler is
		/// attached.
		/// </summary>
		internal override void OnClusterableIconPinClusterMouseClick(string layerId, int clusterNumber, List<int> indexes, double pointX, double pointY, double mapPointX, double mapPointY)
		{
			if (clusterableIconPinClusterMouseClickHandler != null)
			{
				System.Drawing.Point point = new System.Drawing.Point((int)pointX, (int)pointY);
				LatLng latLng = new LatLng(mapPointX, mapPointY);
				clusterableIconPinClusterMouseClickHandler?.Invoke(this, new FeatureClusterMouseClickEventArgs(layerId, clusterNumber, indexes, point, latLng));
			}
		}

		internal override void OnClusterableIconPinClusterMouseOver(string layerId, int clusterNumber, List<int> indexes, double pointX, double pointY, double mapPointX, double mapPointY)
		{
			if (clusterableIconPinClusterMouseOverHandler != null)
			{
				System.Drawing.Point point = new System.Drawing.Point((int)pointX, (int)pointY);
				LatLng latLng = new LatLng(mapPointX, mapPointY);
				clusterableIconPinClusterMouseOverHandler?.Invoke(this, new FeatureClusterMouseEventArgs(layerId, clusterNumber, indexes, point, latLng));
			}
		}

		/// <summary>
		/// The last leave notification, with the same null check, truncation and LatLng argument
		/// order as the others.
		/// </summary>
		internal override void OnClusterableIconPinClusterMouseLeave(string layerId, int clusterNumber, List<int> indexes, double pointX, double pointY, double mapPointX, double mapPointY)
		{
			if (clusterableIconPinClusterMouseLeaveHandler != null)
			{
				System.Drawing.Point point = new System.Drawing.Point((int)pointX, (int)pointY);
				LatLng latLng = new LatLng(mapPointX, mapPointY);
				clusterableIconPinClusterMouseLeaveHandler?.Invoke(this, new FeatureClusterMouseEventArgs(layerId, clusterNumber, indexes, point, latLng));
			}
		}
	}
}
