/*
 * Turns feature callbacks into events on this collection, and writes changed outlines back into
 * their layers. Each callback carries a layer name, a feature sequence number, a screen position
 * and a latitude/longitude. Each mouse relay returns early when its handler field is null.
 * Otherwise it truncates the screen position to a Point, wraps the coordinates in a LatLng and
 * raises the handler with this collection as sender. The outline methods parse a path string with
 * PathExtensions and replace the outline of the feature at the given sequence in the named layer.
 * The polygon drag methods store that outline before checking for a handler, so the layer changes
 * whether or not anyone listens.
 */
using System.Drawing;

using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GeoData.Extensions;
using Calvobex.GoogleMap.Events;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        internal override void OnPolylineMouseLeave(string layerName, int polylineSeq, double mapX, double mapY, double lat, double lng)
        {
            // Checking the handler first means no Point or LatLng is allocated when nothing is
            // subscribed.
            if (polylineMouseLeaveHandler == null)
                return;

            // The cast truncates toward zero, so mapX 12.9 becomes 12 and -3.7 becomes -3;
            // fractional pixels never reach subscribers.
            Point pointEvent = new Point((int)mapX, (int)mapY);

            LatLng latlngEvent = null;

            latlngEvent = new LatLng(lat, lng);


            // polylineSeq is passed through unchanged, so subscribers receive the same sequence
            // number that identifies the feature within layerName.
            polylineMouseLeaveHandler(this, new FeatureMouseEventArgs(layerName, polylineSeq, pointEvent, latlngEvent));
        }

        internal override void OnPolylineMouseClick(string layerName, int polylineSeq, double mapX, double mapY, double lat, double lng, int button)
        {
            if (featureMouseClick == null)
                return;

            Point pointEvent = new Point((int)mapX, (int)mapY);

            LatLng latlngEvent = null;

            latlngEvent = new LatLng(lat, lng);


            // An int cast to an enum is not range checked, so a button value outside
            // MouseButtonOption's named members still reaches subscribers, as an unnamed enum
            // value.
            featureMouseClick(this, new FeatureMouseClickEventArgs(layerName, polylineSeq, pointEvent, latlngEvent, (MouseButtonOption)button));
        }

        internal override void OnPolylineMouseDoubleClick(string layerName, int polylineSeq, double mapX, double mapY, double lat, double lng)
        {
            if (featureMouseDoubleClick == null)
                return;


            Point pointEvent = new Point((int)mapX, (int)mapY);

            LatLng latlngEvent = null;

            latlngEvent = new LatLng(lat, lng);


            featureMouseDoubleClick(this, new FeatureMouseDoubleClickEventArgs(layerName, polylineSeq, pointEvent, latlngEvent));
        }

        internal override void OnPolylineEditableChanged(string layerName, int polylineSeq, bool editable, string path)
        {
            // Parsing runs before the layer lookup, so if FromJson throws, no layer is fetched or
            // changed.
            Path newPath = PathExtensions.FromJson(path);

            var layer = GetPolylineLayer(layerName);

            // SetPath replaces the whole stored outline of the polyline at polylineSeq with the
            // parsed path; no event is raised for this update.
            layer.Collection.SetPath(polylineSeq, newPath);
        }

        internal override void OnPolygonMouseMove(string layerName, int polygonSeq, double mapX, double mapY, double lat, double lng)
        {
            // This relay and OnPolygonMouseLeave differ only in which handler field they check and
            // invoke.
            if (featureMouseEnter == null)
                return;

            Point pointEvent = new Point((int)mapX, (int)mapY);

            LatLng latlngEvent = null;

            latlngEvent = new LatLng(lat, lng);


            // polygonSeq fills the same sequence slot of FeatureMouseEventArgs that polylineSeq
            // fills in the marker relays.
            featureMouseEnter(this, new FeatureMouseEventArgs(layerName, polygonSeq, pointEvent, latlngEvent));
        }

        internal override void OnPolygonMouseLeave(string layerName, int polygonSeq, double mapX, double mapY, double lat, double lng)
        {
            if (polygonMouseLeaveHandler == null)
                return;

            Point pointEvent = new Point((int)mapX, (int)mapY);

            LatLng latlngEvent = null;

            latlngEvent = new LatLng(lat, lng);


            polygonMouseLeaveHandler(this, new FeatureMouseEventArgs(layerName, polygonSeq, pointEvent, latlngEvent));
        }

        internal override void OnPolygonMouseClick(string layerName, int polygonSeq, double mapX, double mapY, double lat, double lng, int button)
        {
            if (featureMouseButtonClick == null)
                return;

            Point pointEvent = new Point((int)mapX, (int)mapY);

            LatLng latlngEvent = null;

            latlngEvent = new LatLng(lat, lng);


            // As with OnPolylineMouseClick, the raw button int is cast without validation.
            featureMouseButtonClick(this, new FeatureMouseClickEventArgs(layerName, polygonSeq, pointEvent, latlngEvent, (MouseButtonOption)button));
        }

        internal override void OnPolygonMouseDoubleClick(string layerName, int polygonSeq, double mapX, double mapY, double lat, double lng)
        {
            if (featureMouseButtonDoubleClick == null)
                return;

            Point pointEvent = new Point((int)mapX, (int)mapY);

            LatLng latlngEvent = null;

            latlngEvent = new LatLng(lat, lng);


            featureMouseButtonDoubleClick(this, new FeatureMouseDoubleClickEventArgs(layerName, polygonSeq, pointEvent, latlngEvent));
        }

        internal override void OnPolygonDragStart(string layerName, int polygonSeq, double mapX, double mapY, double lat, double lng, string path)
        {
            // The Point and LatLng are built before the layer update but are used only for the
            // drag event at the end.
            Point pointEvent = new Point((int)mapX, (int)mapY);

            LatLng latlngEvent = null;

            latlngEvent = new LatLng(lat, lng);

            var layer = GetPolygonLayer(layerName);

            var newPaths = PathExtensions.FromJsonList(path);

            // The outline is stored before the handler check, so the polygon layer holds the
            // dragged shape even when polygonDragStartHandler has no subscribers.
            layer.Collection.SetPaths(polygonSeq, newPaths);

            if (polygonDragStartHandler == null)
                return;

            polygonDragStartHandler(this, new FeatureDragEventArgs(layerName, polygonSeq, pointEvent, latlngEvent));
        }

        internal override void OnPolygonDrag(string layerName, int polygonSeq, double mapX, double mapY, double lat, double lng, string path)
        {
            Point pointEvent = new Point((int)mapX, (int)mapY);

            LatLng latlngEvent = null;

            latlngEvent = new LatLng(lat, lng);

            var layer = GetPolygonLayer(layerName);

            var newPaths = PathExtensions.FromJsonList(path);

            // Same store-then-notify order as OnPolygonDragStart, with polygonDragHandler as the
            // only difference.
            layer.Collection.SetPaths(polygonSeq, newPaths);

            if (polygonDragHandler == null)
                return;

            polygonDragHandler(this, new FeatureDragEventArgs(layerName, polygonSeq, pointEvent, latlngEvent));
        }

        internal override void OnPolygonDragEnd(string layerName, int polygonSeq, double mapX, double mapY, double lat, double lng, string path)
        {
            Point pointEvent = new Point((int)mapX, (int)mapY);

            LatLng latlngEvent = null;

            latlngEvent = new LatLng(lat, lng);

            var layer = GetPolygonLayer(layerName);

            var newPaths = PathExtensions.FromJsonList(path);

            // Storing before raising featureDragEnd means a subscriber reading the layer from the
            // handler already sees the final outline.
            layer.Collection.SetPaths(polygonSeq, newPaths);

            if (featureDragEnd == null)
                return;

            featureDragEnd(this, new FeatureDragEventArgs(layerName, polygonSeq, pointEvent, latlngEvent));
        }

        internal override void OnPolygonEditableChanged(string layerName, int polygonSeq, bool editable, string selectedPaths)
        {
            // Unlike OnPolylineEditableChanged, polygon outlines come as a multi-path string parsed with
            // FromPaths_V3 and are stored with SetPaths rather than SetPath.
            var paths = PathExtensions.FromJsonList(selectedPaths);

            var layer = GetPolygonLayer(layerName);

            layer.Collection.SetPaths(polygonSeq, paths);
        }

        internal override void OnCircleMouseMove(string layerName, int circleSeq, double mapX, double mapY, double lat, double lng)
        {
            // This relay invokes circleMouseMoveHandler, and its sequence parameter is named
            // circleSeq; the code builds the same FeatureMouseEventArgs as the other mouse
            // relays.
            if (circleMouseMoveHandler == null)
                return;

            Point pointEvent = new Point((int)mapX, (int)mapY);

            LatLng latlngEvent = null;

            latlngEvent = new LatLng(lat, lng);


            // The sequence number is passed through unchanged, as in every other relay here.
            circleMouseMoveHandler(this, new FeatureMouseEventArgs(layerName, circleSeq, pointEvent, latlngEvent));
        }
    }
}
