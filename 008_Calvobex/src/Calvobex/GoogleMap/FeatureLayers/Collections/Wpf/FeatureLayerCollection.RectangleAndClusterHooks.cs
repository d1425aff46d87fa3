/*
 * Turns numeric and string arguments from the page into routed events raised on the map control,
 * after truncating screen coordinates to whole pixels and wrapping latitude and longitude pairs in
 * LatLng. Rectangle callbacks that carry south-west and north-east corners first write those
 * corners into the named rectangle layer, so anything reacting to the event already sees the new
 * bounds. Cluster callbacks come in begin and end steps for each clusterable layer kind. The begin
 * step only raises an event. The end step replaces that layer's stored cluster list from JSON
 * before raising its own event.
 */
using System.Windows;

using Calvobex.GoogleMap.FeatureLayers.Events.Wpf;
using Calvobex.GoogleMap.Features.Clusters;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.Maps.Wpf;
using System.Collections.Generic;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.Wpf
{
  public sealed partial class FeatureLayerCollection : LayerCollection
  {
    /// <summary>
    /// Raises the rectangle double-click event. It carries only the pointer's screen and map
    /// position and leaves the rectangle's stored bounds as they are.
    /// </summary>
    internal override void OnRectangleMouseDoubleClick(string layername, int markerIndex, double screenX, double screenY, double positionLat, double positionLng)
    {
      // The int casts truncate toward zero before Point stores doubles again, so screenX 12.9
      // becomes 12 and -0.5 becomes 0.
      Point position = new Point((int)screenX, (int)screenY);
      LatLng latlng = default(LatLng);

      latlng = new LatLng(positionLat, positionLng);
      map.RaiseEvent(new FeatureMouseDoubleClickRoutedEventArgs(layername, markerIndex, position, latlng, RectangleMouseDoubleClickEvent));

    }

    /// <summary>
    /// Handles a rectangle drag that is still in progress: the moved rectangle's corners are stored
    /// first, and then the drag event is raised with the pointer position.
    /// </summary>
    internal override void OnRectangleDrag(string layername, int markerIndex, double screenX, double screenY, double positionLat, double positionLng, double swLat, double swLng, double neLat, double neLng)
    {
      Point position = new Point((int)screenX, (int)screenY);
      LatLng latlng = default(LatLng);

      // Bounds must be written before the RaiseEvent below, because routed event handlers run
      // synchronously and would otherwise read the old corners. The argument order is south-west
      // then north-east, so sw (10, 20) and ne (11, 21) make a box one degree on each side.
      GetRectangleLayer(layername).Collection.SetBounds(markerIndex, new LatLngBounds(swLat, swLng, neLat, neLng));
      latlng = new LatLng(positionLat, positionLng);
      map.RaiseEvent(new FeatureDragRoutedEventArgs(layername, markerIndex, position, latlng, RectangleDragEvent));

    }

    /// <summary>
    /// Same steps as the in-progress drag, but it raises the drag-end event, so the bounds stored
    /// here are the rectangle's final position. Both drag events use FeatureDragRoutedEventArgs,
    /// and handlers can tell them apart only by the routed event they listen to.
    /// </summary>
    internal override void OnRectangleDragEnd(string layername, int markerIndex, double screenX, double screenY, double positionLat, double positionLng, double swLat, double swLng, double neLat, double neLng)
    {
      Point position = new Point((int)screenX, (int)screenY);
      LatLng latlng = default(LatLng);

      GetRectangleLayer(layername).Collection.SetBounds(markerIndex, new LatLngBounds(swLat, swLng, neLat, neLng));
      latlng = new LatLng(positionLat, positionLng);
      map.RaiseEvent(new FeatureDragRoutedEventArgs(layername, markerIndex, position, latlng, RectangleDragEndEvent));

    }

    /// <summary>
    /// Only stores the given corners for the rectangle at markerIndex and raises no event.
    /// </summary>
    internal override void OnRectangleEditableChanged(string layername, int markerIndex, bool visible, double swLat, double swLng, double neLat, double neLng)
    {
      GetRectangleLayer(layername).Collection.SetBounds(markerIndex, new LatLngBounds(swLat, swLng, neLat, neLng));
    }

    /// <summary>
    /// Marks the start of clustering for a clusterable icon layer. Nothing is stored, and the
    /// cluster list stays as it was until the matching end step.
    /// </summary>
    internal override void OnClusterableIconClusteringBegin(string layername)
    {
      map.RaiseEvent(new FeatureClusteringRoutedEventArgs(layername, ClusterableIconClusteringBeginEvent));
    }

    /// <summary>
    /// Ends icon-layer clustering by swapping the stored clusters for the ones in the JSON array.
    /// </summary>
    internal override void OnClusterableIconClusteringEnd(string layername, string jsonClusters)
    {
      ClusterableIconLayer layer = GetClusterableIconLayer(layername);
      // Clearing before AddRange means the list is replaced, not merged, so a JSON "[]" leaves it
      // empty. If deserialization throws, the list has already been emptied and the end event
      // below is not raised.
      layer.ClusterCollection.Clusters.Clear();
      layer.ClusterCollection.Clusters.AddRange(JsonHelper.Deserialize<Cluster[]>(jsonClusters));

      // Raised after the list is refilled, so handlers of the end event read the new clusters.
      map.RaiseEvent(new FeatureClusteringRoutedEventArgs(layername, ClusterableIconClusteringEndEvent));

    }

    /// <summary>
    /// Pointer entered an icon-layer cluster. clusterIndex and markerIndexes are passed on
    /// unchanged, with the screen position truncated as in the rectangle handlers.
    /// </summary>
    internal override void OnClusterableIconClusterMouseOver(string layername, int clusterIndex, List<int> markerIndexes, double screenX, double screenY, double positionLat, double positionLng)
    {
      Point screenPosition = new Point((int)screenX, (int)screenY);
      LatLng position = default(LatLng);

      position = new LatLng(positionLat, positionLng);
      map.RaiseEvent(new FeatureClusterMouseRoutedEventArgs(layername, clusterIndex, markerIndexes, screenPosition, position, ClusterableIconClusterMouseOverEvent));

    }

    /// <summary>
    /// Pointer left an icon-layer cluster and carries the same data as the mouse-over event.
    /// </summary>
    internal override void OnClusterableIconClusterMouseLeave(string layername, int clusterIndex, List<int> markerIndexes, double screenX, double screenY, double positionLat, double positionLng)
    {
      Point screenPosition = new Point((int)screenX, (int)screenY);
      LatLng position = default(LatLng);

      position = new LatLng(positionLat, positionLng);

      map.RaiseEvent(new FeatureClusterMouseRoutedEventArgs(layername, clusterIndex, markerIndexes, screenPosition, position, ClusterableIconClusterMouseLeaveEvent));

    }

    /// <summary>
    /// Start of clustering for a char-pin layer, following the same begin and end pattern as the
    /// icon layer.
    /// </summary>
    internal override void OnClusterableCharPinClusteringBegin(string layername)
    {
      map.RaiseEvent(new FeatureClusteringRoutedEventArgs(layername, ClusterableCharPinClusteringBeginEvent));
    }

    /// <summary>
    /// Replaces the char-pin layer's clusters from JSON, with the same clear-then-add order and
    /// failure behaviour as the icon-layer version.
    /// </summary>
    internal override void OnClusterableCharPinClusteringEnd(string layername, string jsonClusters)
    {
      ClusterableCharPinLayer layer = GetClusterableCharPinLayer(layername);
      layer.ClusterCollection.Clusters.Clear();
      layer.ClusterCollection.Clusters.AddRange(JsonHelper.Deserialize<Cluster[]>(jsonClusters));

      map.RaiseEvent(new FeatureClusteringRoutedEventArgs(layername, ClusterableCharPinClusteringEndEvent));
    }

    /// <summary>
    /// Mouse-over on a char-pin cluster.
    /// </summary>
    internal override void OnClusterableCharPinClusterMouseOver(string layername, int clusterIndex, List<int> markerIndexes, double screenX, double screenY, double positionLat, double positionLng)
    {
      Point screenPosition = new Point((int)screenX, (int)screenY);
      LatLng position = default(LatLng);

      position = new LatLng(positionLat, positionLng);
      map.RaiseEvent(new FeatureClusterMouseRoutedEventArgs(layername, clusterIndex, markerIndexes, screenPosition, position, ClusterableCharPinClusterMouseOverEvent));
    }

    /// <summary>
    /// Mouse-leave on a char-pin cluster.
    /// </summary>
    internal override void OnClusterableCharPinClusterMouseLeave(string layername, int clusterIndex, List<int> markerIndexes, double screenX, double screenY, double positionLat, double positionLng)
    {
      Point screenPosition = new Point((int)screenX, (int)screenY);
      LatLng position = default(LatLng);

      position = new LatLng(positionLat, positionLng);

      map.RaiseEvent(new FeatureClusterMouseRoutedEventArgs(layername, clusterIndex, markerIndexes, screenPosition, position, ClusterableCharPinClusterMouseLeaveEvent));

    }

    /// <summary>
    /// Start of clustering for a dot-pin layer.
    /// </summary>
    internal override void OnClusterableDotPinClusteringBegin(string layername)
    {
      map.RaiseEvent(new FeatureClusteringRoutedEventArgs(layername, ClusterableDotPinClusteringBeginEvent));
    }

    /// <summary>
    /// Replaces the dot-pin layer's stored clusters, then raises the dot-pin end event.
    /// </summary>
    internal override void OnClusterableDotPinClusteringEnd(string layername, string jsonClusters)
    {
      ClusterableDotPinLayer layer = GetClusterableDotPinLayer(layername);
      layer.ClusterCollection.Clusters.Clear();
      layer.ClusterCollection.Clusters.AddRange(JsonHelper.Deserialize<Cluster[]>(jsonClusters));

      map.RaiseEvent(new FeatureClusteringRoutedEventArgs(layername, ClusterableDotPinClusteringEndEvent));
    }

    /// <summary>
    /// Click on a dot-pin cluster. It uses FeatureClusterMouseClickRoutedEventArgs, not the
    /// mouse-over and mouse-leave argument type, so click handlers must expect that class.
    /// </summary>
    internal override void OnClusterableDotPinClusterMouseClick(string layername, int clusterIndex, List<int> markerIndexes, double screenX, double screenY, double positionLat, double positionLng)
    {
      Point screenPosition = new Point((int)screenX, (int)screenY);
      LatLng position = default(LatLng);

      position = new LatLng(positionLat, positionLng);

      map.RaiseEvent(new FeatureClusterMouseClickRoutedEventArgs(layername, clusterIndex, markerIndexes, screenPosition, position, ClusterableDotPinClusterMouseClickEvent));

    }

    /// <summary>
    /// Start of clustering for an icon-pin layer.
    /// </summary>
    internal override void OnClusterableIconPinClusteringBegin(string layername)
    {
      map.RaiseEvent(new FeatureClusteringRoutedEventArgs(layername, ClusterableIconPinClusteringBeginEvent));
    }

    /// <summary>
    /// Replaces the icon-pin layer's stored clusters, then raises the icon-pin end event.
    /// </summary>
    internal override void OnClusterableIconPinClusteringEnd(string layername, string jsonClusters)
    {
      ClusterableIconPinLayer layer = GetClusterableIconPinLayer(layername);
      layer.ClusterCollection.Clusters.Clear();
      layer.ClusterCollection.Clusters.AddRange(JsonHelper.Deserialize<Cluster[]>(jsonClusters));

      map.RaiseEvent(new FeatureClusteringRoutedEventArgs(layername, ClusterableIconPinClusteringEndEvent));

    }

    /// <summary>
    /// Click on an icon-pin cluster, built the same way as the dot-pin click.
    /// </summary>
    internal override void OnClusterableIconPinClusterMouseClick(string layername, int clusterIndex, List<int> markerIndexes, double screenX, double screenY, double positionLat, double positionLng)
    {
      Point screenPosition = new Point((int)screenX, (int)screenY);
      LatLng position = default(LatLng);

      position = new LatLng(positionLat, positionLng);

      map.RaiseEvent(new FeatureClusterMouseClickRoutedEventArgs(layername, clusterIndex, markerIndexes, screenPosition, position, ClusterableIconPinClusterMouseClickEvent));

    }

    /// <summary>
    /// Mouse-over on an icon-pin cluster.
    /// </summary>
    internal override void OnClusterableIconPinClusterMouseOver(string layername, int clusterIndex, List<int> markerIndexes, double screenX, double screenY, double positionLat, double positionLng)
    {
      Point screenPosition = new Point((int)screenX, (int)screenY);
      LatLng position = default(LatLng);

      position = new LatLng(positionLat, positionLng);

      map.RaiseEvent(new FeatureClusterMouseRoutedEventArgs(layername, clusterIndex, markerIndexes, screenPosition, position, ClusterableIconPinClusterMouseOverEvent));

    }

    /// <summary>
    /// Mouse-leave on an icon-pin cluster.
    /// </summary>
    internal override void OnClusterableIconPinClusterMouseLeave(string layername, int clusterIndex, List<int> marker_indexes, double screenX, double screenY, double positionLat, double positionLng)
    {
      Point screenPosition = new Point((int)screenX, (int)screenY);
      LatLng position = default(LatLng);

      position = new LatLng(positionLat, positionLng);
      map.RaiseEvent(new FeatureClusterMouseRoutedEventArgs(layername, clusterIndex, marker_indexes, screenPosition, position, ClusterableIconPinClusterMouseLeaveEvent));
    }

    /// <summary>
    /// Start of clustering for a text-pin layer. It only raises the begin event and stores nothing.
    /// </summary>
    internal override void OnClusterableTextPinClusteringBegin(string layername)
    {
      map.RaiseEvent(new FeatureClusteringRoutedEventArgs(layername, ClusterableTextPinClusteringBeginEvent));
    }
  }
}
