/*
 * The marker leave, click and double-click hooks and the remaining shape and cluster hooks of the
 * WPF feature layer collection: each raises the routed event of the layer type on the map.
 */
using System.Collections.Generic;
using System.Windows;

using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.FeatureLayers.Events.Wpf;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.Wpf
{
    public sealed partial class FeatureLayerCollection
    {
        /// <summary>
        /// Turns a mouse-leave report for one marker into a routed event on the map. The layer type
        /// picks the event, so the same layer id and feature id reach a different routed event
        /// depending on whether the layer is, for example, a plain TextPin or a ClusterableTextPin.
        /// </summary>
        internal override void OnMarkerMouseLeave(EFeatureLayerType type, string layerId, int featureId, double screenX, double screenY, double lat, double lon)
        {
            // Each of the eighteen cases below assigns this before its break, and the default case
            // returns, so the compiler can prove it is set when the event is raised. A new case
            // that forgets to assign it will not compile.
            RoutedEvent routedEvent;
            switch (type)
            {
                case EFeatureLayerType.Icon: routedEvent = IconMouseLeaveEvent; break;
                case EFeatureLayerType.ClusterableIcon: routedEvent = ClusterableIconMouseLeaveEvent; break;
                case EFeatureLayerType.CharPin: routedEvent = CharPinMouseLeaveEvent; break;
                case EFeatureLayerType.ClusterableCharPin: routedEvent = ClusterableCharPinMouseLeaveEvent; break;
                case EFeatureLayerType.DotPin: routedEvent = DotPinMouseLeaveEvent; break;
                case EFeatureLayerType.ClusterableDotPin: routedEvent = ClusterableDotPinMouseLeaveEvent; break;
                case EFeatureLayerType.IconPin: routedEvent = IconPinMouseLeaveEvent; break;
                case EFeatureLayerType.ClusterableIconPin: routedEvent = ClusterableIconPinMouseLeaveEvent; break;
                case EFeatureLayerType.TextPin: routedEvent = TextPinMouseLeaveEvent; break;
                case EFeatureLayerType.ClusterableTextPin: routedEvent = ClusterableTextPinMouseLeaveEvent; break;
                case EFeatureLayerType.Pin1: routedEvent = Pin1MouseLeaveEvent; break;
                case EFeatureLayerType.ClusterablePin1: routedEvent = ClusterablePin1MouseLeaveEvent; break;
                case EFeatureLayerType.Pin2: routedEvent = Pin2MouseLeaveEvent; break;
                case EFeatureLayerType.ClusterablePin2: routedEvent = ClusterablePin2MouseLeaveEvent; break;
                case EFeatureLayerType.Pin3: routedEvent = Pin3MouseLeaveEvent; break;
                case EFeatureLayerType.ClusterablePin3: routedEvent = ClusterablePin3MouseLeaveEvent; break;
                case EFeatureLayerType.Pin4: routedEvent = Pin4MouseLeaveEvent; break;
                case EFeatureLayerType.ClusterablePin4: routedEvent = ClusterablePin4MouseLeaveEvent; break;
                // Any type not listed here ends the call with no event raised and no exception, so
                // such reports are simply ignored.
                default: return;
            }
            // The screen coordinates are cast to int before the Point is built, which drops the
            // fraction toward zero. For example, screenX 120.8 and screenY -4.6 become (120, -4).
            // Latitude and longitude keep full double precision in the LatLng. The routed event
            // chosen by the switch goes into the args, and the map raises it.
            map.RaiseEvent(new FeatureMouseRoutedEventArgs(layerId, featureId, new Point((int)screenX, (int)screenY), new LatLng(lat, lon), routedEvent));
        }

        /// <summary>
        /// This uses the same type-to-event mapping as the leave hook, but for clicks. It also
        /// carries the pressed mouse button as a raw int.
        /// </summary>
        internal override void OnMarkerMouseClick(EFeatureLayerType type, string layerId, int featureId, double screenX, double screenY, double lat, double lon, int button)
        {
            RoutedEvent routedEvent;
            switch (type)
            {
                case EFeatureLayerType.Icon: routedEvent = IconMouseClickEvent; break;
                case EFeatureLayerType.ClusterableIcon: routedEvent = ClusterableIconMouseClickEvent; break;
                case EFeatureLayerType.CharPin: routedEvent = CharPinMouseClickEvent; break;
                case EFeatureLayerType.ClusterableCharPin: routedEvent = ClusterableCharPinMouseClickEvent; break;
                case EFeatureLayerType.DotPin: routedEvent = DotPinMouseClickEvent; break;
                case EFeatureLayerType.ClusterableDotPin: routedEvent = ClusterableDotPinMouseClickEvent; break;
                case EFeatureLayerType.IconPin: routedEvent = IconPinMouseClickEvent; break;
                case EFeatureLayerType.ClusterableIconPin: routedEvent = ClusterableIconPinMouseClickEvent; break;
                case EFeatureLayerType.TextPin: routedEvent = TextPinMouseClickEvent; break;
                case EFeatureLayerType.ClusterableTextPin: routedEvent = ClusterableTextPinMouseClickEvent; break;
                case EFeatureLayerType.Pin1: routedEvent = Pin1MouseClickEvent; break;
                case EFeatureLayerType.ClusterablePin1: routedEvent = ClusterablePin1MouseClickEvent; break;
                case EFeatureLayerType.Pin2: routedEvent = Pin2MouseClickEvent; break;
                case EFeatureLayerType.ClusterablePin2: routedEvent = ClusterablePin2MouseClickEvent; break;
                case EFeatureLayerType.Pin3: routedEvent = Pin3MouseClickEvent; break;
                case EFeatureLayerType.ClusterablePin3: routedEvent = ClusterablePin3MouseClickEvent; break;
                case EFeatureLayerType.Pin4: routedEvent = Pin4MouseClickEvent; break;
                case EFeatureLayerType.ClusterablePin4: routedEvent = ClusterablePin4MouseClickEvent; break;
                default: return;
            }
            // The button int is cast straight to MouseButtonOption. A C# enum cast does not check
            // the value, so an int that matches no member still reaches handlers as an undefined
            // enum value.
            map.RaiseEvent(new FeatureMouseClickRoutedEventArgs(layerId, featureId, new Point((int)screenX, (int)screenY), new LatLng(lat, lon), (Calvobex.GoogleMap.Events.MouseButtonOption)button, routedEvent));
        }

        /// <summary>
        /// Double-click mirrors the leave hook: the same eighteen types, the same coordinate
        /// truncation, and no button value.
        /// </summary>
        internal override void OnMarkerMouseDoubleClick(EFeatureLayerType type, string layerId, int featureId, double screenX, double screenY, double lat, double lon)
        {
            RoutedEvent routedEvent;
            switch (type)
            {
                case EFeatureLayerType.Icon: routedEvent = IconMouseDoubleClickEvent; break;
                case EFeatureLayerType.ClusterableIcon: routedEvent = ClusterableIconMouseDoubleClickEvent; break;
                case EFeatureLayerType.CharPin: routedEvent = CharPinMouseDoubleClickEvent; break;
                case EFeatureLayerType.ClusterableCharPin: routedEvent = ClusterableCharPinMouseDoubleClickEvent; break;
                case EFeatureLayerType.DotPin: routedEvent = DotPinMouseDoubleClickEvent; break;
                case EFeatureLayerType.ClusterableDotPin: routedEvent = ClusterableDotPinMouseDoubleClickEvent; break;
                case EFeatureLayerType.IconPin: routedEvent = IconPinMouseDoubleClickEvent; break;
                case EFeatureLayerType.ClusterableIconPin: routedEvent = ClusterableIconPinMouseDoubleClickEvent; break;
                case EFeatureLayerType.TextPin: routedEvent = TextPinMouseDoubleClickEvent; break;
                case EFeatureLayerType.ClusterableTextPin: routedEvent = ClusterableTextPinMouseDoubleClickEvent; break;
                case EFeatureLayerType.Pin1: routedEvent = Pin1MouseDoubleClickEvent; break;
                case EFeatureLayerType.ClusterablePin1: routedEvent = ClusterablePin1MouseDoubleClickEvent; break;
                case EFeatureLayerType.Pin2: routedEvent = Pin2MouseDoubleClickEvent; break;
                case EFeatureLayerType.ClusterablePin2: routedEvent = ClusterablePin2MouseDoubleClickEvent; break;
                case EFeatureLayerType.Pin3: routedEvent = Pin3MouseDoubleClickEvent; break;
                case EFeatureLayerType.ClusterablePin3: routedEvent = ClusterablePin3MouseDoubleClickEvent; break;
                case EFeatureLayerType.Pin4: routedEvent = Pin4MouseDoubleClickEvent; break;
                case EFeatureLayerType.ClusterablePin4: routedEvent = ClusterablePin4MouseDoubleClickEvent; break;
                // As with the other marker hooks, an unlisted type returns before anything is
                // raised.
                default: return;
            }
            map.RaiseEvent(new FeatureMouseDoubleClickRoutedEventArgs(layerId, featureId, new Point((int)screenX, (int)screenY), new LatLng(lat, lon), routedEvent));
        }

        /// <summary>
        /// Shape hooks need no switch because each shape kind has one routed event, so a polygon
        /// click always raises PolygonMouseClickEvent. The index parameter fills the same args slot
        /// that the marker hooks fill with a feature id.
        /// </summary>
        internal override void OnPolygonMouseClick(string layerId, int featureIndex, double x, double y, double lat, double lng, int mouseButtonOption)
        {
            map.RaiseEvent(new FeatureMouseClickRoutedEventArgs(layerId, featureIndex, new Point((int)x, (int)y), new LatLng(lat, lng), (Calvobex.GoogleMap.Events.MouseButtonOption)mouseButtonOption, PolygonMouseClickEvent));
        }

        /// <summary>
        /// A circle double-click builds the same args type as a marker double-click. Handlers of
        /// both therefore read the layer id, index, point and position the same way.
        /// </summary>
        internal override void OnCircleMouseDoubleClick(string layerId, int featureIndex, double x, double y, double lat, double lng)
        {
            map.RaiseEvent(new FeatureMouseDoubleClickRoutedEventArgs(layerId, featureIndex, new Point((int)x, (int)y), new LatLng(lat, lng), CircleMouseDoubleClickEvent));
        }

        /// <summary>
        /// Mouse move over a rectangle reuses FeatureMouseRoutedEventArgs, the args type the marker
        /// leave hook uses, with fractional pixels truncated.
        /// </summary>
        internal override void OnRectangleMouseMove(string layerId, int featureIndex, double x, double y, double lat, double lng)
        {
            map.RaiseEvent(new FeatureMouseRoutedEventArgs(layerId, featureIndex, new Point((int)x, (int)y), new LatLng(lat, lng), RectangleMouseMoveEvent));
        }

        /// <summary>
        /// As with the polygon click, the mouseButtonOption int is cast to the enum without any
        /// range check.
        /// </summary>
        internal override void OnRectangleMouseClick(string layerId, int featureIndex, double x, double y, double lat, double lng, int mouseButtonOption)
        {
            map.RaiseEvent(new FeatureMouseClickRoutedEventArgs(layerId, featureIndex, new Point((int)x, (int)y), new LatLng(lat, lng), (Calvobex.GoogleMap.Events.MouseButtonOption)mouseButtonOption, RectangleMouseClickEvent));
        }

        /// <summary>
        /// Receives the rectangle's corner coordinates along with the pointer position. It stores
        /// the new bounds before telling listeners that the drag began.
        /// </summary>
        internal override void OnRectangleDragStart(string layerId, int featureIndex, double x, double y, double lat, double lng, double swLat, double swLng, double neLat, double neLng)
        {
            // The bounds are written into the layer's collection first, so a
            // RectangleDragStartEvent handler that reads the feature's bounds sees these values
            // rather than the earlier ones. The arguments are passed as the south-west pair and
            // then the north-east pair. For example, swLat 10, swLng 20, neLat 11 and neLng 21
            // describe a box spanning one degree of latitude and one of longitude.
            GetRectangleLayer(layerId).Collection.SetBounds(featureIndex, new LatLngBounds(swLat, swLng, neLat, neLng));
            // The drag-start args carry only the pointer point and position, not the bounds.
            // Listeners that need the bounds read them from the layer updated just above.
            map.RaiseEvent(new FeatureDragRoutedEventArgs(layerId, featureIndex, new Point((int)x, (int)y), new LatLng(lat, lng), RectangleDragStartEvent));
        }

        /// <summary>
        /// Cluster hooks pass a cluster index and the markerIndexes list of that cluster, in place
        /// of a single feature id. The list is passed on to the args, and no mouse button is
        /// included even for this click.
        /// </summary>
        internal override void OnClusterableIconClusterMouseClick(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lng)
        {
            map.RaiseEvent(new FeatureClusterMouseClickRoutedEventArgs(layerId, clusterIndex, markerIndexes, new Point((int)x, (int)y), new LatLng(lat, lng), ClusterableIconClusterMouseClickEvent));
        }

        internal override void OnClusterableCharPinClusterMouseClick(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lng)
        {
            map.RaiseEvent(new FeatureClusterMouseClickRoutedEventArgs(layerId, clusterIndex, markerIndexes, new Point((int)x, (int)y), new LatLng(lat, lng), ClusterableCharPinClusterMouseClickEvent));
        }

        /// <summary>
        /// Hover and leave over a dot-pin cluster use FeatureClusterMouseRoutedEventArgs, while
        /// cluster clicks use FeatureClusterMouseClickRoutedEventArgs. Handlers must therefore
        /// subscribe with the matching args type.
        /// </summary>
        internal override void OnClusterableDotPinClusterMouseOver(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lng)
        {
            map.RaiseEvent(new FeatureClusterMouseRoutedEventArgs(layerId, clusterIndex, markerIndexes, new Point((int)x, (int)y), new LatLng(lat, lng), ClusterableDotPinClusterMouseOverEvent));
        }

        internal override void OnClusterableDotPinClusterMouseLeave(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lng)
        {
            map.RaiseEvent(new FeatureClusterMouseRoutedEventArgs(layerId, clusterIndex, markerIndexes, new Point((int)x, (int)y), new LatLng(lat, lng), ClusterableDotPinClusterMouseLeaveEvent));
        }

        /// <summary>
        /// The text-pin cluster hooks differ from the dot-pin ones only in which routed event they
        /// raise.
        /// </summary>
        internal override void OnClusterableTextPinClusterMouseOver(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lng)
        {
            map.RaiseEvent(new FeatureClusterMouseRoutedEventArgs(layerId, clusterIndex, markerIndexes, new Point((int)x, (int)y), new LatLng(lat, lng), ClusterableTextPinClusterMouseOverEvent));
        }

        internal override void OnClusterableTextPinClusterMouseLeave(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lng)
        {
            map.RaiseEvent(new FeatureClusterMouseRoutedEventArgs(layerId, clusterIndex, markerIndexes, new Point((int)x, (int)y), new LatLng(lat, lng), ClusterableTextPinClusterMouseLeaveEvent));
        }

        /// <summary>
        /// Each numbered-pin cluster hook is tied to one fixed routed event. The layer type and
        /// action are encoded in the method name rather than chosen by a switch, so this method
        /// only ever raises ClusterablePin1ClusterMouseOverEvent.
        /// </summary>
        internal override void OnClusterablePin1ClusterMouseOver(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lng)
        {
            map.RaiseEvent(new FeatureClusterMouseRoutedEventArgs(layerId, clusterIndex, markerIndexes, new Point((int)x, (int)y), new LatLng(lat, lng), ClusterablePin1ClusterMouseOverEvent));
        }

        internal override void OnClusterablePin2ClusterMouseLeave(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lng)
        {
            map.RaiseEvent(new FeatureClusterMouseRoutedEventArgs(layerId, clusterIndex, markerIndexes, new Point((int)x, (int)y), new LatLng(lat, lng), ClusterablePin2ClusterMouseLeaveEvent));
        }

        internal override void OnClusterablePin3ClusterMouseOver(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lng)
        {
            map.RaiseEvent(new FeatureClusterMouseRoutedEventArgs(layerId, clusterIndex, markerIndexes, new Point((int)x, (int)y), new LatLng(lat, lng), ClusterablePin3ClusterMouseOverEvent));
        }

        /// <summary>
        /// As in every cluster hook, the screen point is truncated to whole pixels, while the
        /// latitude, longitude and marker index list pass through unchanged.
        /// </summary>
        internal override void OnClusterablePin4ClusterMouseLeave(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lng)
        {
            map.RaiseEvent(new FeatureClusterMouseRoutedEventArgs(layerId, clusterIndex, markerIndexes, new Point((int)x, (int)y), new LatLng(lat, lng), ClusterablePin4ClusterMouseLeaveEvent));
        }
    }
}
