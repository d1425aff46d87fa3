/*
 * Receives shape notifications from the embedded map and turns them into routed events raised on
 * map. Each notification carries a layerId string and a shape id, and most also carry a screen
 * position and a latitude/longitude. Each handler builds a LatLng from lat and lng and a Point
 * from x and y cut to whole pixels, then calls map.RaiseEvent with the matching event identifier.
 * Drag handlers, and the two handlers without positions, also write the shape's new geometry into
 * the layer found by layerId: polygon paths parsed from a string with faw, or a circle's center and
 * radius. Events are always raised before the geometry is stored.
 */
namespace Calvobex.GoogleMap.FeatureLayers.Collections.Wpf
{
    using System.Collections.Generic;
    using System.Windows;

    using GeoData;
    using GeoData.Extensions;
    using FeatureLayers.Events.Wpf;
    using Calvobex.GoogleMap.Events;

    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Raises PolygonMouseLeaveEvent for polygonID and changes no stored geometry.
        /// </summary>
        internal override void OnPolygonMouseLeave(string layerId, int polygonID, double x, double y, double lat, double lng)
        {
            LatLng latLng = new LatLng(lat, lng);
            // The casts truncate toward zero, so x = 12.7, y = -3.9 gives Point(12, -3). Every
            // handler here drops fractional pixels the same way.
            Point point = new Point((int)x, (int)y);

            map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                layerId, 
                polygonID,
                point, 
                latLng, 
                PolygonMouseLeaveEvent)
                );
        }

        /// <summary>
        /// Same as the leave handler, but wraps the data in FeatureMouseDoubleClickRoutedEventArgs
        /// with PolygonMouseDoubleClickEvent.
        /// </summary>
        internal override void OnPolygonMouseDoubleClick(string layerId, int polygonID, double x, double y, double lat, double lng)
        {
            LatLng latLng = new LatLng(lat, lng);
            Point point = new Point((int)x, (int)y);

            map.RaiseEvent(new FeatureMouseDoubleClickRoutedEventArgs(
                layerId, 
                polygonID, 
                point, 
                latLng, 
                PolygonMouseDoubleClickEvent)
                );
        }

        /// <summary>
        /// Start of a polygon drag: raises PolygonDragStartEvent, then replaces the polygon's
        /// stored paths with those parsed from pathsString.
        /// </summary>
        internal override void OnPolygonDragStart(string layerId, int polygonID, double x, double y, double lat, double lng, string pathsString)
        {                                                                  
            LatLng latLng = new LatLng(lat, lng);
            // pathsString is parsed before the event is raised, so if faw throws, no event is
            // raised and nothing is stored.
            List<Path> paths = pathsString.FromJsonList();
            Point point = new Point((int)x, (int)y);
                
            // WPF RaiseEvent runs handlers synchronously, so while they run, the stored paths
            // still hold the geometry from before this call.
            map.RaiseEvent(new FeatureDragRoutedEventArgs(
                layerId, 
                polygonID, 
                point, 
                latLng, 
                PolygonDragStartEvent)
                );

            PolygonLayer layer = this.GetPolygonLayer(layerId);

            layer.Collection.SetPaths(polygonID, paths);
        }

        /// <summary>
        /// Raises PolygonDragEvent during the drag, so each intermediate position overwrites the
        /// stored paths in turn.
        /// </summary>
        internal override void OnPolygonDrag(string layerId, int polygonID, double x, double y, double lat, double lng, string pathsString)
        {
            LatLng latLng = new LatLng(lat, lng);
            List<Path> paths = pathsString.FromJsonList();
            Point point = new Point((int)x, (int)y);

            map.RaiseEvent(new FeatureDragRoutedEventArgs(
                layerId,
                polygonID, 
                point, 
                latLng, 
                PolygonDragEvent)
                );

            PolygonLayer layer = this.GetPolygonLayer(layerId);

            layer.Collection.SetPaths(polygonID, paths);
        }

        /// <summary>
        /// Raises PolygonDragEndEvent; once this returns, the stored paths hold the final dragged
        /// shape.
        /// </summary>
        internal override void OnPolygonDragEnd(string layerId, int polygonID, double x, double y, double lat, double lng, string pathsString)
        {
            LatLng latLng = new LatLng(lat, lng);
            List<Path> paths = pathsString.FromJsonList();
            Point point = new Point((int)x, (int)y);

            map.RaiseEvent(new FeatureDragRoutedEventArgs(
                layerId,
                polygonID, 
                point, 
                latLng, 
                PolygonDragEndEvent)
                );

            PolygonLayer layer = this.GetPolygonLayer(layerId);

            layer.Collection.SetPaths(polygonID, paths);
        }

        /// <summary>
        /// Stores the parsed paths for polygonID without raising any routed event.
        /// </summary>
        internal override void OnPolygonEditableChanged(string layerId, int polygonID, bool editable, string pathsString)
        {
            List<Path> paths = pathsString.FromJsonList();
            this.GetPolygonLayer(layerId).Collection.SetPaths(polygonID, paths);
        }

        /// <summary>
        /// Raises CircleMouseMoveEvent for circleID; no geometry is stored.
        /// </summary>
        internal override void OnCircleMouseMove(string layerId, int circleID, double x, double y, double lat, double lng)
        {
            LatLng latLng = new LatLng(lat, lng);
            Point point = new Point((int)x, (int)y);

            map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                layerId,
                circleID, 
                point, 
                latLng, 
                CircleMouseMoveEvent)
                );
        }

        /// <summary>
        /// Raises CircleMouseLeaveEvent for circleID; no geometry is stored.
        /// </summary>
        internal override void OnCircleMouseLeave(string layerId, int circleID, double x, double y, double lat, double lng)
        {
            LatLng latLng = new LatLng(lat, lng);
            Point point = new Point((int)x, (int)y);

            map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                layerId, 
                circleID, 
                point, 
                latLng, 
                CircleMouseLeaveEvent)
                );
        }

        /// <summary>
        /// Raises CircleMouseClickEvent. type is cast straight to MouseButtonOption, and an int
        /// outside the enum's named members still converts, so handlers receive it unchanged.
        /// </summary>
        internal override void OnCircleMouseClick(string layerId, int circleID, double x, double y, double lat, double lng, int type)
        {
            LatLng latLng = new LatLng(lat, lng);
            Point point = new Point((int)x, (int)y);

            map.RaiseEvent(new FeatureMouseClickRoutedEventArgs(
                layerId, 
                circleID, 
                point, 
                latLng, 
                (MouseButtonOption)type, 
                CircleMouseClickEvent)
                );
        }

        /// <summary>
        /// Start of a circle drag: raises CircleDragStartEvent, then stores centerLat and centerLng
        /// as the circle's center, and its radius.
        /// </summary>
        internal override void OnCircleDragStart(string layerId, int circleID, double x, double y, double lat, double lng, double centerLat, double centerLng, double radius)
        {
            LatLng latLng = new LatLng(lat, lng);
            Point point = new Point((int)x, (int)y);

            map.RaiseEvent(new FeatureDragRoutedEventArgs(
                layerId,
                circleID, 
                point, 
                latLng, 
                CircleDragStartEvent)
                );

            CircleLayer layer = this.GetCircleLayer(layerId);
                
            // Center is set before radius, and both come after the event, so drag handlers still
            // see the circle as it was before this call.
            layer.Collection.SetCenter(circleID, centerLat, centerLng);
            layer.Collection.SetRadius(circleID, radius);
        }

        /// <summary>
        /// Raises CircleDragEvent during the drag; center and radius are overwritten on every call.
        /// </summary>
        internal override void OnCircleDrag(string layerId, int circleID, double x, double y, double lat, double lng, double centerLat, double centerLng, double radius)
        {
            LatLng latLng = new LatLng(lat, lng);
            Point point = new Point((int)x, (int)y);

            map.RaiseEvent(new FeatureDragRoutedEventArgs(
                layerId, 
                circleID, 
                point, 
                latLng, 
                CircleDragEvent)
                );
                
            CircleLayer layer = this.GetCircleLayer(layerId);

            layer.Collection.SetCenter(circleID, centerLat, centerLng);
            layer.Collection.SetRadius(circleID, radius);
        }

        /// <summary>
        /// Raises CircleDragEndEvent, then stores the final center and radius.
        /// </summary>
        internal override void OnCircleDragEnd(string layerId, int circleID, double x, double y, double lat, double lng, double centerLat, double centerLng, double radius)
        {
            LatLng latLng = new LatLng(lat, lng);
            Point point = new Point((int)x, (int)y);

            map.RaiseEvent(new FeatureDragRoutedEventArgs(
                layerId, 
                circleID, 
                point, 
                latLng, 
                CircleDragEndEvent)
                );

            CircleLayer layer = this.GetCircleLayer(layerId);

            layer.Collection.SetCenter(circleID, centerLat, centerLng);
            layer.Collection.SetRadius(circleID, radius);
        }

        /// <summary>
        /// Stores the center and radius for circleID without raising any routed event.
        /// </summary>
        internal override void OnCircleEditableChanged(string layerId, int circleID, bool editable, double centerLat, double centerLng, double radius)
        {
            CircleLayer layer = GetCircleLayer(layerId);

            layer.Collection.SetCenter(circleID, centerLat, centerLng);
            layer.Collection.SetRadius(circleID, radius);
        }

        /// <summary>
        /// Raises RectangleMouseLeaveEvent for rectangleID; no rectangle geometry is stored here.
        /// </summary>
        internal override void OnRectangleMouseLeave(string layerId, int rectangleID, double x, double y, double lat, double lng)
        {
            LatLng latLng = new LatLng(lat, lng);
            Point point = new Point((int)x, (int)y);

            map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                layerId,
                rectangleID, 
                point, 
                latLng, 
                RectangleMouseLeaveEvent)
                );
        }
    }
}
