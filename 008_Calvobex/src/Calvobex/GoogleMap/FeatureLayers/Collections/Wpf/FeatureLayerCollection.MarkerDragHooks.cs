/*
 * Keeps dragged map features in step with the user's drag and reports each step as a routed event
 * on the map. Both methods take a layer kind, a layer tag, an item index, a screen position and
 * the new latitude and longitude. They find the item through the layer getter that matches the
 * kind, write the coordinates onto it, then raise a FeatureDragRoutedEventArgs on map. The first
 * method raises each kind's drag-start event and the second raises its ongoing drag event. Shape
 * layers are left untouched by both.
 */
using Calvobex.GoogleMap.FeatureLayers.Events.Wpf;
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.Features.Markers.Legacy;
using Calvobex.GoogleMap.Features.Markers.Pins;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.Maps.Wpf;
using System.Windows;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.Wpf
{
	public sealed partial class FeatureLayerCollection : LayerCollection
	{
		#region Features Events

		/// <summary>
		/// Handles the start of a drag: it stores the dragged item's new position and raises the
		/// matching *DragStartEvent. layerTag picks the layer and layerItemIndex picks the item
		/// within it, and neither is checked here. The lookup comes first, so if it throws, no
		/// coordinates are written and no event is raised.
		/// </summary>
		internal override void OnMarkerDragStart(EFeatureLayerType type, string layerTag, int layerItemIndex, double x, double y, double lat, double lng)
		{
			// Built once and shared by every branch. The same lat and lng are also written
			// straight onto the item, so the event payload and the stored item always agree.
			LatLng position = new LatLng(lat, lng);
			// The casts truncate toward zero before the values go back into the double-based
			// Point, so fractions are dropped: x = 12.7, y = -3.9 gives (12, -3).
			Point screenpt = new Point((int)x, (int)y);

			// Each marker kind has its own branch because each lives behind its own layer getter
			// and event identifier. An enum value not named in any case falls out of the switch
			// with no effect.
			switch (type)
			{
				case EFeatureLayerType.Icon:
					// Icon layers expose their items as IconCollection, while every pin layer
					// below uses MarkerCollection.
					Icon icon = GetIconLayer(layerTag).IconCollection[layerItemIndex];
					// Coordinates are written before the event is raised, so a handler that reads
					// the item back through its layer already sees the dragged position.
					icon.Lat = lat;
					icon.Lng = lng;

					// The routed event passed last decides which handlers run. Apart from the
					// layer lookup, it is the only thing that differs between branches.
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, IconDragStartEvent));
					break;

				// Clusterable kinds go through a separate getter from their plain counterparts, so
				// type must name the same kind as the layer that the tag belongs to.
				case EFeatureLayerType.ClusterableIcon:
					Icon clusterableIcon = GetClusterableIconLayer(layerTag).IconCollection[layerItemIndex];
					clusterableIcon.Lat = lat;
					clusterableIcon.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterableIconDragStartEvent));
					break;

				case EFeatureLayerType.CharPin:
					CharPin charPin = GetCharPinLayer(layerTag).MarkerCollection[layerItemIndex];
					charPin.Lat = lat;
					charPin.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, CharPinDragStartEvent));
					break;

				case EFeatureLayerType.ClusterableCharPin:
					CharPin clusterableCharPin = GetClusterableCharPinLayer(layerTag).MarkerCollection[layerItemIndex];
					clusterableCharPin.Lat = lat;
					clusterableCharPin.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterableCharPinDragStartEvent));
					break;

				case EFeatureLayerType.DotPin:
					// Dot, icon and text pins follow the same three steps: fetch from
					// MarkerCollection, set Lat then Lng, and raise the kind's own start event.
					DotPin dotPin = GetDotPinLayer(layerTag).MarkerCollection[layerItemIndex];
					dotPin.Lat = lat;
					dotPin.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, DotPinDragStartEvent));
					break;

				case EFeatureLayerType.ClusterableDotPin:
					DotPin clusterableDotPin = GetClusterableDotPinLayer(layerTag).MarkerCollection[layerItemIndex];
					clusterableDotPin.Lat = lat;
					clusterableDotPin.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterableDotPinDragStartEvent));
					break;

				case EFeatureLayerType.IconPin:
					IconPin iconPin = GetIconPinLayer(layerTag).MarkerCollection[layerItemIndex];
					iconPin.Lat = lat;
					iconPin.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, IconPinDragStartEvent));
					break;

				case EFeatureLayerType.ClusterableIconPin:
					IconPin clusterableIconPin = GetClusterableIconPinLayer(layerTag).MarkerCollection[layerItemIndex];
					clusterableIconPin.Lat = lat;
					clusterableIconPin.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterableIconPinDragStartEvent));
					break;

				case EFeatureLayerType.TextPin:
					TextPin textPin = GetTextPinLayer(layerTag).MarkerCollection[layerItemIndex];
					textPin.Lat = lat;
					textPin.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, TextPinDragStartEvent));
					break;

				case EFeatureLayerType.ClusterableTextPin:
					TextPin clusterableTextPin = GetClusterableTextPinLayer(layerTag).MarkerCollection[layerItemIndex];
					clusterableTextPin.Lat = lat;
					clusterableTextPin.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterableTextPinDragStartEvent));
					break;

				// Pin1 to Pin4 and their clusterable forms each use a distinct getter and start
				// event. Mixing them up would move an item in the wrong layer or notify the wrong
				// handlers.
				case EFeatureLayerType.Pin1:
					Pin1 pin1 = GetPin1Layer(layerTag).MarkerCollection[layerItemIndex];
					pin1.Lat = lat;
					pin1.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, Pin1DragStartEvent));
					break;

				case EFeatureLayerType.ClusterablePin1:
					Pin1 clusterablePin1 = GetClusterablePin1Layer(layerTag).MarkerCollection[layerItemIndex];
					clusterablePin1.Lat = lat;
					clusterablePin1.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterablePin1DragStartEvent));
					break;

				case EFeatureLayerType.Pin2:
					Pin2 pin2 = GetPin2Layer(layerTag).MarkerCollection[layerItemIndex];
					pin2.Lat = lat;
					pin2.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, Pin2DragStartEvent));
					break;

				case EFeatureLayerType.ClusterablePin2:
					Pin2 clusterablePin2 = GetClusterablePin2Layer(layerTag).MarkerCollection[layerItemIndex];
					clusterablePin2.Lat = lat;
					clusterablePin2.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterablePin2DragStartEvent));
					break;

				case EFeatureLayerType.Pin3:
					Pin3 pin3 = GetPin3Layer(layerTag).MarkerCollection[layerItemIndex];
					pin3.Lat = lat;
					pin3.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, Pin3DragStartEvent));
					break;

				case EFeatureLayerType.ClusterablePin3:
					Pin3 clusterablePin3 = GetClusterablePin3Layer(layerTag).MarkerCollection[layerItemIndex];
					clusterablePin3.Lat = lat;
					clusterablePin3.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterablePin3DragStartEvent));
					break;

				case EFeatureLayerType.Pin4:
					Pin4 pin4 = GetPin4Layer(layerTag).MarkerCollection[layerItemIndex];
					pin4.Lat = lat;
					pin4.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, Pin4DragStartEvent));
					break;

				case EFeatureLayerType.ClusterablePin4:
					Pin4 clusterablePin4 = GetClusterablePin4Layer(layerTag).MarkerCollection[layerItemIndex];
					clusterablePin4.Lat = lat;
					clusterablePin4.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterablePin4DragStartEvent));
					break;

				// Shape kinds end the method at once: nothing is looked up, no item is moved and
				// no drag event is raised.
				case EFeatureLayerType.Polyline:
				case EFeatureLayerType.Polygon:
				case EFeatureLayerType.Heatmap:
				case EFeatureLayerType.Circle:
				case EFeatureLayerType.Rectangle:
					return;
			}
		}

		/// <summary>
		/// Handles each move during a drag. It repeats the start handler's lookup, write and raise
		/// steps for every kind, but raises the *DragEvent identifiers instead of *DragStartEvent,
		/// so handlers can tell a move from a start by the routed event alone. Because the item is
		/// overwritten on every call, it holds the position from the latest call.
		/// </summary>
		internal override void OnMarkerDrag(EFeatureLayerType type, string layerTag, int layerItemIndex, double x, double y, double lat, double lng)
		{
			LatLng position = new LatLng(lat, lng);
			// Uses the same truncation as the start handler, so start and move events report
			// screen points on the same whole-number grid, e.g. x = 40.99 becomes 40.
			Point screenpt = new Point((int)x, (int)y);

			// The case list must stay aligned with the start handler. A kind added to only one
			// switch gets start events without moves, or moves without a start.
			switch (type)
			{
				case EFeatureLayerType.Icon:
					Icon icon = GetIconLayer(layerTag).IconCollection[layerItemIndex];
					// As in the start handler, coordinates are written before raising. Reversing
					// that order would let handlers see the previous position.
					icon.Lat = lat;
					icon.Lng = lng;

					// The event args carry the tag and index rather than the item itself, so a
					// handler reaches the item again through the layer with that tag and that
					// index.
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, IconDragEvent));
					break;

				case EFeatureLayerType.ClusterableIcon:
					Icon clusterableIcon = GetClusterableIconLayer(layerTag).IconCollection[layerItemIndex];
					clusterableIcon.Lat = lat;
					clusterableIcon.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterableIconDragEvent));
					break;

				case EFeatureLayerType.CharPin:
					CharPin charPin = GetCharPinLayer(layerTag).MarkerCollection[layerItemIndex];
					charPin.Lat = lat;
					charPin.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, CharPinDragEvent));
					break;

				case EFeatureLayerType.ClusterableCharPin:
					CharPin clusterableCharPin = GetClusterableCharPinLayer(layerTag).MarkerCollection[layerItemIndex];
					clusterableCharPin.Lat = lat;
					clusterableCharPin.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterableCharPinDragEvent));
					break;

				case EFeatureLayerType.DotPin:
					DotPin dotPin = GetDotPinLayer(layerTag).MarkerCollection[layerItemIndex];
					dotPin.Lat = lat;
					dotPin.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, DotPinDragEvent));
					break;

				case EFeatureLayerType.ClusterableDotPin:
					DotPin clusterableDotPin = GetClusterableDotPinLayer(layerTag).MarkerCollection[layerItemIndex];
					clusterableDotPin.Lat = lat;
					clusterableDotPin.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterableDotPinDragEvent));
					break;

				case EFeatureLayerType.IconPin:
					IconPin iconPin = GetIconPinLayer(layerTag).MarkerCollection[layerItemIndex];
					iconPin.Lat = lat;
					iconPin.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, IconPinDragEvent));
					break;

				case EFeatureLayerType.ClusterableIconPin:
					// The clusterable icon pin is fetched from its own layer, not the plain icon
					// pin layer, even when both share the same tag text.
					IconPin clusterableIconPin = GetClusterableIconPinLayer(layerTag).MarkerCollection[layerItemIndex];
					clusterableIconPin.Lat = lat;
					clusterableIconPin.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterableIconPinDragEvent));
					break;

				case EFeatureLayerType.TextPin:
					TextPin textPin = GetTextPinLayer(layerTag).MarkerCollection[layerItemIndex];
					textPin.Lat = lat;
					textPin.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, TextPinDragEvent));
					break;

				case EFeatureLayerType.ClusterableTextPin:
					TextPin clusterableTextPin = GetClusterableTextPinLayer(layerTag).MarkerCollection[layerItemIndex];
					clusterableTextPin.Lat = lat;
					clusterableTextPin.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterableTextPinDragEvent));
					break;

				// Each numbered pin kind uses its own getter and drag event. A new kind needs a
				// case here and in the start handler, or both methods ignore its drags without any
				// error.
				case EFeatureLayerType.Pin1:
					Pin1 pin1 = GetPin1Layer(layerTag).MarkerCollection[layerItemIndex];
					pin1.Lat = lat;
					pin1.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, Pin1DragEvent));
					break;

				case EFeatureLayerType.ClusterablePin1:
					Pin1 clusterablePin1 = GetClusterablePin1Layer(layerTag).MarkerCollection[layerItemIndex];
					clusterablePin1.Lat = lat;
					clusterablePin1.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterablePin1DragEvent));
					break;

				case EFeatureLayerType.Pin2:
					Pin2 pin2 = GetPin2Layer(layerTag).MarkerCollection[layerItemIndex];
					pin2.Lat = lat;
					pin2.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, Pin2DragEvent));
					break;

				case EFeatureLayerType.ClusterablePin2:
					Pin2 clusterablePin2 = GetClusterablePin2Layer(layerTag).MarkerCollection[layerItemIndex];
					clusterablePin2.Lat = lat;
					clusterablePin2.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterablePin2DragEvent));
					break;

				case EFeatureLayerType.Pin3:
					Pin3 pin3 = GetPin3Layer(layerTag).MarkerCollection[layerItemIndex];
					pin3.Lat = lat;
					pin3.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, Pin3DragEvent));
					break;

				case EFeatureLayerType.ClusterablePin3:
					Pin3 clusterablePin3 = GetClusterablePin3Layer(layerTag).MarkerCollection[layerItemIndex];
					clusterablePin3.Lat = lat;
					clusterablePin3.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterablePin3DragEvent));
					break;

				case EFeatureLayerType.Pin4:
					Pin4 pin4 = GetPin4Layer(layerTag).MarkerCollection[layerItemIndex];
					pin4.Lat = lat;
					pin4.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, Pin4DragEvent));
					break;

				case EFeatureLayerType.ClusterablePin4:
					Pin4 clusterablePin4 = GetClusterablePin4Layer(layerTag).MarkerCollection[layerItemIndex];
					clusterablePin4.Lat = lat;
					clusterablePin4.Lng = lng;

					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerTag, layerItemIndex, screenpt, position, ClusterablePin4DragEvent));
					break;

				// Shapes get no move events either, matching the start handler, so neither method
				// ever reports a shape as dragged or changes its coordinates.
				case EFeatureLayerType.Polyline:
				case EFeatureLayerType.Polygon:
				case EFeatureLayerType.Heatmap:
				case EFeatureLayerType.Circle:
				case EFeatureLayerType.Rectangle:
					return;
			}
		}

		#endregion
	}
}
