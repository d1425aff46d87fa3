/*
 * Turns notifications about map features into WPF routed events raised on the map control, where
 * each feature is found by a layer id plus its index within that layer. For dropped icons and pins
 * it first writes the new latitude and longitude into the stored feature, then raises the matching
 * drag-end event. For line drags it parses the path from JSON and replaces the stored path before
 * raising the drag-start, drag or drag-end event. Mouse move, leave, click and double-click on
 * lines, and mouse move on polygons, only raise events and change no stored state. Every handler
 * that reports a position cuts the screen point to whole pixels and pairs it with the geographic
 * point.
 */
using Calvobex.GoogleMap.DataLayers;
using Calvobex.GoogleMap.FeatureLayers.Events.Wpf;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
using Calvobex.GoogleMap.Features.Markers.Legacy;
using Calvobex.GoogleMap.Features.Markers.Pins;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GeoData.Extensions;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.Wpf
{
	/// <summary>
	/// This class contains the collections of the layers that feature GoogleMap objects.
	/// </summary>
	public sealed partial class FeatureLayerCollection : LayerCollection
	{
		/// <summary>
		/// Handles the end of a drag for any point-like feature. It picks the layer getter and the
		/// routed event from fType, writes the dropped position into the feature at featureIndex,
		/// then raises the event. The same layerId and featureIndex go into the event arguments, so
		/// handlers can find the same feature again.
		/// </summary>
		internal override void OnMarkerDragEnd(EFeatureLayerType fType, string layerId, int featureIndex, double x, double y, double lat, double lng)
		{
			// The int casts drop the fraction toward zero before the Point is built, so x = 120.9
			// and y = -3.7 give the point (120, -3).
			System.Windows.Point coordinates = new System.Windows.Point((int)x, (int)y);
			// The geographic position is kept at full double precision. Only the screen point is
			// truncated.
			Calvobex.GoogleMap.GeoData.LatLng featureLocation = new Calvobex.GoogleMap.GeoData.LatLng(lat, lng);
			// Each plain feature type and its clusterable variant has its own layer getter and its
			// own drag-end event. Adding a feature type therefore needs a new case that pairs the
			// right getter with the right event.
			switch (fType)
			{
			case EFeatureLayerType.Icon:
				{
					// Icon layers keep their features in IconCollection, while every pin type
					// below uses MarkerCollection. In both cases featureIndex is a position in the
					// layer's collection.
					Calvobex.GoogleMap.Features.Icon icon = GetIconLayer(layerId).IconCollection[featureIndex];
					// The new position is stored before the event is raised, so handlers that read
					// the feature already see where it was dropped.
					icon.Lat = lat;
					icon.Lng = lng;
					// The event is raised on the map element, so applications subscribe there and
					// not on the layer.
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, IconDragEndEvent));
					break;
				}
			case EFeatureLayerType.ClusterableIcon:
				{
					// Clusterable icons live in layers looked up by a separate getter, even though
					// the feature type is the same Icon as in the plain case.
					Calvobex.GoogleMap.Features.Icon icon = GetClusterableIconLayer(layerId).IconCollection[featureIndex];
					icon.Lat = lat;
					icon.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, ClusterableIconDragEndEvent));
					break;
				}
			case EFeatureLayerType.CharPin:
				{
					// CharPin, DotPin, IconPin, TextPin and Pin1 to Pin4 all follow the same three
					// steps: look up the pin, overwrite Lat and Lng, then raise the type's
					// drag-end event.
					CharPin pin = GetCharPinLayer(layerId).MarkerCollection[featureIndex];
					pin.Lat = lat;
					pin.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, CharPinDragEndEvent));
					break;
				}
			case EFeatureLayerType.ClusterableCharPin:
				{
					// Same steps as the plain CharPin case, but through the clusterable layer
					// getter and with the clusterable event.
					CharPin pin = GetClusterableCharPinLayer(layerId).MarkerCollection[featureIndex];
					pin.Lat = lat;
					pin.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, ClusterableCharPinDragEndEvent));
					break;
				}
			case EFeatureLayerType.DotPin:
				{
					DotPin pin = GetDotPinLayer(layerId).MarkerCollection[featureIndex];
					pin.Lat = lat;
					pin.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, DotPinDragEndEvent));
					break;
				}
			case EFeatureLayerType.ClusterableDotPin:
				{
					DotPin pin = GetClusterableDotPinLayer(layerId).MarkerCollection[featureIndex];
					pin.Lat = lat;
					pin.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, ClusterableDotPinDragEndEvent));
					break;
				}
			case EFeatureLayerType.IconPin:
				{
					IconPin pin = GetIconPinLayer(layerId).MarkerCollection[featureIndex];
					pin.Lat = lat;
					pin.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, IconPinDragEndEvent));
					break;
				}
			case EFeatureLayerType.ClusterableIconPin:
				{
					IconPin pin = GetClusterableIconPinLayer(layerId).MarkerCollection[featureIndex];
					pin.Lat = lat;
					pin.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, ClusterableIconPinDragEndEvent));
					break;
				}
			case EFeatureLayerType.TextPin:
				{
					TextPin pin = GetTextPinLayer(layerId).MarkerCollection[featureIndex];
					pin.Lat = lat;
					pin.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, TextPinDragEndEvent));
					break;
				}
			case EFeatureLayerType.ClusterableTextPin:
				{
					TextPin pin = GetClusterableTextPinLayer(layerId).MarkerCollection[featureIndex];
					pin.Lat = lat;
					pin.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, ClusterableTextPinDragEndEvent));
					break;
				}
			case EFeatureLayerType.Pin1:
				{
					Pin1 pin = GetPin1Layer(layerId).MarkerCollection[featureIndex];
					pin.Lat = lat;
					pin.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, Pin1DragEndEvent));
					break;
				}
			case EFeatureLayerType.ClusterablePin1:
				{
					Pin1 pin = GetClusterablePin1Layer(layerId).MarkerCollection[featureIndex];
					pin.Lat = lat;
					pin.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, ClusterablePin1DragEndEvent));
					break;
				}
			case EFeatureLayerType.Pin2:
				{
					Pin2 pin = GetPin2Layer(layerId).MarkerCollection[featureIndex];
					pin.Lat = lat;
					pin.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, Pin2DragEndEvent));
					break;
				}
			case EFeatureLayerType.ClusterablePin2:
				{
					Pin2 pin = GetClusterablePin2Layer(layerId).MarkerCollection[featureIndex];
					pin.Lat = lat;
					pin.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, ClusterablePin2DragEndEvent));
					break;
				}
			case EFeatureLayerType.Pin3:
				{
					Pin3 pin = GetPin3Layer(layerId).MarkerCollection[featureIndex];
					pin.Lat = lat;
					pin.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, Pin3DragEndEvent));
					break;
				}
			case EFeatureLayerType.ClusterablePin3:
				{
					Pin3 pin = GetClusterablePin3Layer(layerId).MarkerCollection[featureIndex];
					pin.Lat = lat;
					pin.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, ClusterablePin3DragEndEvent));
					break;
				}
			case EFeatureLayerType.Pin4:
				{
					Pin4 pin = GetPin4Layer(layerId).MarkerCollection[featureIndex];
					pin.Lat = lat;
					pin.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, Pin4DragEndEvent));
					break;
				}
			case EFeatureLayerType.ClusterablePin4:
				{
					Pin4 pin = GetClusterablePin4Layer(layerId).MarkerCollection[featureIndex];
					pin.Lat = lat;
					pin.Lng = lng;
					map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, ClusterablePin4DragEndEvent));
					break;
				}
			// Shape and heatmap types do nothing here: no position is stored and no event is
			// raised. Any enum value without a case also leaves the switch with nothing done,
			// because there is no default branch.
			case EFeatureLayerType.Polyline:
			case EFeatureLayerType.Polygon:
			case EFeatureLayerType.Heatmap:
			case EFeatureLayerType.Circle:
			case EFeatureLayerType.Rectangle:
				break;
			}
		}

		/// <summary>
		/// Raises the polyline mouse-move event with the pointer position. No stored state changes.
		/// </summary>
		internal override void OnPolylineMouseMove(string layerId, int featureIndex, double x, double y, double lat, double lng)
		{
			System.Windows.Point coordinates = new System.Windows.Point((int)x, (int)y);
			Calvobex.GoogleMap.GeoData.LatLng featureLocation = new Calvobex.GoogleMap.GeoData.LatLng(lat, lng);
			map.RaiseEvent(new FeatureMouseRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, PolylineMouseMoveEvent));
		}

		/// <summary>
		/// Raises the polyline mouse-leave event in the same way, with the position at which the
		/// pointer left.
		/// </summary>
		internal override void OnPolylineMouseLeave(string layerId, int featureIndex, double x, double y, double lat, double lng)
		{
			System.Windows.Point coordinates = new System.Windows.Point((int)x, (int)y);
			Calvobex.GoogleMap.GeoData.LatLng featureLocation = new Calvobex.GoogleMap.GeoData.LatLng(lat, lng);
			map.RaiseEvent(new FeatureMouseRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, PolylineMouseLeaveEvent));
		}

		/// <summary>
		/// Reports a click on a polyline. mouseButtonOption arrives as a plain integer and is
		/// passed on as the event's button value.
		/// </summary>
		internal override void OnPolylineMouseClick(string layerId, int featureIndex, double x, double y, double lat, double lng, int mouseButtonOption)
		{
			System.Windows.Point coordinates = new System.Windows.Point((int)x, (int)y);
			Calvobex.GoogleMap.GeoData.LatLng featureLocation = new Calvobex.GoogleMap.GeoData.LatLng(lat, lng);
			// A C# cast from int to an enum does not check the value, so an integer with no named
			// member still reaches handlers as that raw number.
			map.RaiseEvent(new FeatureMouseClickRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, (Calvobex.GoogleMap.Events.MouseButtonOption)mouseButtonOption, PolylineMouseClickEvent));
		}

		/// <summary>
		/// Raises the polyline double-click event. Unlike the single click, it carries no button
		/// value.
		/// </summary>
		internal override void OnPolylineMouseDoubleClick(string layerId, int featureIndex, double x, double y, double lat, double lng)
		{
			System.Windows.Point coordinates = new System.Windows.Point((int)x, (int)y);
			Calvobex.GoogleMap.GeoData.LatLng featureLocation = new Calvobex.GoogleMap.GeoData.LatLng(lat, lng);
			map.RaiseEvent(new FeatureMouseDoubleClickRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, PolylineMouseDoubleClickEvent));
		}

		/// <summary>
		/// Handles the start of a polyline drag. The full path is sent along with the event, and it
		/// is stored before the drag-start event is raised.
		/// </summary>
		internal override void OnPolylineDragStart(string layerId, int featureIndex, double x, double y, double lat, double lng, string pathJSON)
		{
			System.Windows.Point coordinates = new System.Windows.Point((int)x, (int)y);
			Calvobex.GoogleMap.GeoData.LatLng featureLocation = new Calvobex.GoogleMap.GeoData.LatLng(lat, lng);
			// pathJSON holds the whole vertex list of the line at the moment of the notification,
			// not only the point that moved.
			Calvobex.GoogleMap.GeoData.Path path = PathExtensions.FromJson(pathJSON);
			// The stored path of the polyline at featureIndex is replaced outright, so handlers
			// read the line as it now looks on the map.
			GetPolylineLayer(layerId).Collection.SetPath(featureIndex, path);
			// The drag-start notification uses the same drag argument type as the marker drag-end
			// events.
			map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, PolylineDragStartEvent));
		}

		/// <summary>
		/// Handles each step of a polyline drag. The path is parsed and stored on every step, so
		/// the stored line follows the drag as it goes.
		/// </summary>
		internal override void OnPolylineDrag(string layerId, int featureIndex, double x, double y, double lat, double lng, string pathJSON)
		{
			System.Windows.Point coordinates = new System.Windows.Point((int)x, (int)y);
			Calvobex.GoogleMap.GeoData.LatLng featureLocation = new Calvobex.GoogleMap.GeoData.LatLng(lat, lng);
			Calvobex.GoogleMap.GeoData.Path path = PathExtensions.FromJson(pathJSON);
			GetPolylineLayer(layerId).Collection.SetPath(featureIndex, path);
			// Handlers run after the stored path has been updated for this step.
			map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, PolylineDragEvent));
		}

		/// <summary>
		/// Handles the end of a polyline drag. The final path is stored before the drag-end event,
		/// so handlers see the line's final shape.
		/// </summary>
		internal override void OnPolylineDragEnd(string layerId, int featureIndex, double x, double y, double lat, double lng, string pathJSON)
		{
			System.Windows.Point coordinates = new System.Windows.Point((int)x, (int)y);
			Calvobex.GoogleMap.GeoData.LatLng featureLocation = new Calvobex.GoogleMap.GeoData.LatLng(lat, lng);
			Calvobex.GoogleMap.GeoData.Path path = PathExtensions.FromJson(pathJSON);
			GetPolylineLayer(layerId).Collection.SetPath(featureIndex, path);
			map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, PolylineDragEndEvent));
		}

		/// <summary>
		/// Replaces a polyline's path from JSON without raising any event. Unlike the three drag
		/// handlers, it takes no position or screen point.
		/// </summary>
		internal override void OnPolylineEditableChanged(string layerId, int featureIndex, bool preserveViewport, string pathJSON)
		{
			Calvobex.GoogleMap.GeoData.Path path = PathExtensions.FromJson(pathJSON);
			GetPolylineLayer(layerId).Collection.SetPath(featureIndex, path);
		}

		/// <summary>
		/// Raises the polygon mouse-move event. It works the same way as the polyline mouse-move
		/// handler, but with the polygon event.
		/// </summary>
		internal override void OnPolygonMouseMove(string layerId, int featureIndex, double x, double y, double lat, double lng)
		{
			System.Windows.Point coordinates = new System.Windows.Point((int)x, (int)y);
			Calvobex.GoogleMap.GeoData.LatLng featureLocation = new Calvobex.GoogleMap.GeoData.LatLng(lat, lng);
			map.RaiseEvent(new FeatureMouseRoutedEventArgs(layerId, featureIndex, coordinates, featureLocation, PolygonMouseMoveEvent));
		}
	}
}
