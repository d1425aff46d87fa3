/*
 * Relays map-side activity on circle, rectangle, generic feature and cluster layers to handlers
 * the host application registers, each time turning the raw screen coordinates into a Point and
 * the latitude/longitude into a LatLng. Circle and rectangle drag notifications first write the
 * reported center and radius, or south-west/north-east bounds, into the layer's stored collection
 * and only then raise the handler, so the stored shape follows the map whether or not anyone
 * listens. The two methods taking a state flag store geometry the same way but raise nothing. When
 * clustering ends, the layer's cluster list is refilled from JSON before the end event is raised.
 * Layers are found by layerId and shapes within them by index.
 */
using System.Collections.Generic;
using System.Drawing;

using Calvobex.GoogleMap.GeoData;

using Calvobex.GoogleMap;
using Calvobex.GoogleMap.Events;

using Calvobex.GoogleMap.FeatureLayers;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    /// <summary>
    /// Layer collection class for FeatureLayerControl related class.
    /// This class holds the features information.
    /// </summary>
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        #region Mouse Events for FeatureData

        /// <summary>
        /// Raises circleMouseLeaveHandler; when no handler is attached nothing is built at all. The
        /// int casts truncate toward zero, so mx 12.9 becomes 12 and -0.5 becomes 0.
        /// </summary>
        internal override void OnCircleMouseLeave(string layerId, int index, double mx, double my, double lat, double lng)
        {
            if (circleMouseLeaveHandler != null)
            {
                var point = new Point((int)mx, (int)my);
                var clickPosition = new LatLng(lat, lng);
#pragma warning disable CS0618
                // CS0618 is the obsolete-member warning, silenced only around this event-args
                // construction.
                this.circleMouseLeaveHandler(this, new FeatureMouseEventArgs(layerId, index, point, clickPosition));
#pragma warning restore CS0618
            }
        }

        /// <summary>
        /// Click variant for circles: the extra button value is cast straight to MouseButtonOption
        /// with no range check, so a number the enum does not define still passes through
        /// unchanged.
        /// </summary>
        internal override void OnCircleMouseClick(string layerId, int index, double mx, double my, double lat, double lng, int button)
        {
            if (circleMouseClickHandler != null)
            {
                var point = new Point((int)mx, (int)my);
                var clickPosition = new LatLng(lat, lng);
                this.circleMouseClickHandler(this, new FeatureMouseClickEventArgs(layerId, index, point, clickPosition, (MouseButtonOption)button));
            }
        }

        /// <summary>
        /// Same pattern as the leave notification, raising circleMouseDoubleClickHandler instead.
        /// </summary>
        internal override void OnCircleMouseDoubleClick(string layerId, int index, double mx, double my, double lat, double lng)
        {
            if (circleMouseDoubleClickHandler != null)
            {
                var point = new Point((int)mx, (int)my);
                var clickPosition = new LatLng(lat, lng);
                this.circleMouseDoubleClickHandler(this, new FeatureMouseDoubleClickEventArgs(layerId, index, point, clickPosition));
            }
        }

        #endregion

        #region Drag Events for FeatureData

        /// <summary>
        /// Circle drag start. Two positions arrive: lat/lng with mx/my go to the event as the
        /// pointer location, while lat_c/lng_c and radius are what gets stored for the circle at
        /// index.
        /// </summary>
        internal override void OnCircleDragStart(string layerId, int index, double mx, double my, double lat, double lng, double lat_c, double lng_c, double radius)
        {
            var point = new Point((int)mx, (int)my);
            var position = new LatLng(lat, lng);

            // The store update runs before and regardless of the handler check, so a handler
            // reading the layer already sees the new center and radius.
            var layer = this.GetCircleLayer(layerId);
            layer.Collection.SetCenter(index, lat_c, lng_c);
            layer.Collection.SetRadius(index, radius);

            if (circleDragStartHandler != null)
                this.circleDragStartHandler(this, new FeatureDragEventArgs(layerId, index, point, position));
        }

        /// <summary>
        /// Same as the drag-start method but raises circleDragHandler, so the stored circle is
        /// rewritten on every drag step.
        /// </summary>
        internal override void OnCircleDrag(string layerId, int index, double mx, double my, double lat, double lng, double lat_c, double lng_c, double radius)
        {
            var point = new Point((int)mx, (int)my);
            var position = new LatLng(lat, lng);

            var layer = this.GetCircleLayer(layerId);
            layer.Collection.SetCenter(index, lat_c, lng_c);
            layer.Collection.SetRadius(index, radius);

            if (circleDragHandler != null)
                this.circleDragHandler(this, new FeatureDragEventArgs(layerId, index, point, position));
        }

        /// <summary>
        /// Final drag notification; the center and radius stored here are the ones the circle keeps
        /// after the drag, then circleDragEndHandler is raised.
        /// </summary>
        internal override void OnCircleDragEnd(string layerId, int index, double mx, double my, double lat, double lng, double lat_c, double lng_c, double radius)
        {
            var point = new Point((int)mx, (int)my);
            var position = new LatLng(lat, lng);

            var layer = this.GetCircleLayer(layerId);
            layer.Collection.SetCenter(index, lat_c, lng_c);
            layer.Collection.SetRadius(index, radius);

            if (circleDragEndHandler != null)
                this.circleDragEndHandler(this, new FeatureDragEventArgs(layerId, index, point, position));
        }

        /// <summary>
        /// Writes center and radius for the circle at index without raising any event; state is not
        /// consulted.
        /// </summary>
        internal override void OnCircleEditableChanged(string layerId, int index, bool state, double lat, double lng, double radius)
        {
            var layer = this.GetCircleLayer(layerId);
            layer.Collection.SetCenter(index, lat, lng);
            layer.Collection.SetRadius(index, radius);
        }

        #endregion

        #region Mouse Events for FeatureData

        /// <summary>
        /// Feature mouse notification raising rectangleMouseMoveHandler, built the same way as the
        /// circle leave event.
        /// </summary>
        internal override void OnRectangleMouseMove(string layerId, int index, double mx, double my, double lat, double lng)
        {
            if (rectangleMouseMoveHandler != null)
            {
                var point = new Point((int)mx, (int)my);
                var clickPosition = new LatLng(lat, lng);
#pragma warning disable CS0618
                this.rectangleMouseMoveHandler(this, new FeatureMouseEventArgs(layerId, index, point, clickPosition));
#pragma warning restore CS0618
            }
        }

        /// <summary>
        /// Identical to the previous method apart from raising rectangleMouseLeaveHandler.
        /// </summary>
        internal override void OnRectangleMouseLeave(string layerId, int index, double mx, double my, double lat, double lng)
        {
            if (rectangleMouseLeaveHandler != null)
            {
                var point = new Point((int)mx, (int)my);
                var clickPosition = new LatLng(lat, lng);
#pragma warning disable CS0618
                this.rectangleMouseLeaveHandler(this, new FeatureMouseEventArgs(layerId, index, point, clickPosition));
#pragma warning restore CS0618
            }
        }

        /// <summary>
        /// Click for features; the button number is cast to MouseButtonOption exactly as in the
        /// circle click.
        /// </summary>
        internal override void OnRectangleMouseClick(string layerId, int index, double mx, double my, double lat, double lng, int button)
        {
            if (rectangleMouseClickHandler != null)
            {
                var point = new Point((int)mx, (int)my);
                var clickPosition = new LatLng(lat, lng);
                this.rectangleMouseClickHandler(this, new FeatureMouseClickEventArgs(layerId, index, point, clickPosition, (MouseButtonOption)button));
            }
        }

        /// <summary>
        /// Double-click for features, raising rectangleMouseDoubleClickHandler.
        /// </summary>
        internal override void OnRectangleMouseDoubleClick(string layerId, int index, double mx, double my, double lat, double lng)
        {
            if (rectangleMouseDoubleClickHandler != null)
            {
                var point = new Point((int)mx, (int)my);
                var clickPosition = new LatLng(lat, lng);
                this.rectangleMouseDoubleClickHandler(this, new FeatureMouseDoubleClickEventArgs(layerId, index, point, clickPosition));
            }
        }

        #endregion

        #region Drag Events for FeatureData

        /// <summary>
        /// Rectangle drag: the argument order matters, because LatLngBounds is built as south-west
        /// latitude, south-west longitude, north-east latitude, north-east longitude.
        /// </summary>
        internal override void OnRectangleDragStart(string layerId, int index, double mx, double my, double lat, double lng, double lat_sw, double lng_sw, double lat_ne, double lng_ne)
        {
            var point = new Point((int)mx, (int)my);
            var position = new LatLng(lat, lng);

            // Bounds are stored before rectangleDragStartHandler runs, keeping the collection in step
            // even with no handler attached.
            var layer = this.GetRectangleLayer(layerId);
            layer.Collection.SetBounds(index, new LatLngBounds(lat_sw, lng_sw, lat_ne, lng_ne));

            if (rectangleDragStartHandler != null)
                this.rectangleDragStartHandler(this, new FeatureDragEventArgs(layerId, index, point, position));
        }

        /// <summary>
        /// Same storing step as the previous method, then raises rectangleDragHandler.
        /// </summary>
        internal override void OnRectangleDrag(string layerId, int index, double mx, double my, double lat, double lng, double lat_sw, double lng_sw, double lat_ne, double lng_ne)
        {
            var point = new Point((int)mx, (int)my);
            var position = new LatLng(lat, lng);

            var layer = this.GetRectangleLayer(layerId);
            layer.Collection.SetBounds(index, new LatLngBounds(lat_sw, lng_sw, lat_ne, lng_ne));

            if (rectangleDragHandler != null)
                this.rectangleDragHandler(this, new FeatureDragEventArgs(layerId, index, point, position));
        }

        /// <summary>
        /// Same storing step again, then raises rectangleDragEndHandler.
        /// </summary>
        internal override void OnRectangleDragEnd(string layerId, int index, double mx, double my, double lat, double lng, double lat_sw, double lng_sw, double lat_ne, double lng_ne)
        {
            var point = new Point((int)mx, (int)my);
            var position = new LatLng(lat, lng);

            var layer = this.GetRectangleLayer(layerId);
            layer.Collection.SetBounds(index, new LatLngBounds(lat_sw, lng_sw, lat_ne, lng_ne));

            if (rectangleDragEndHandler != null)
                this.rectangleDragEndHandler(this, new FeatureDragEventArgs(layerId, index, point, position));
        }

        /// <summary>
        /// Rectangle counterpart of the circle store-only method: bounds are written, no event is
        /// raised and state is not read.
        /// </summary>
        internal override void OnRectangleEditableChanged(string layerId, int index, bool state, double lat_sw, double lng_sw, double lat_ne, double lng_ne)
        {
            var layer = this.GetRectangleLayer(layerId);
            layer.Collection.SetBounds(index, new LatLngBounds(lat_sw, lng_sw, lat_ne, lng_ne));
        }

        #endregion

        /// <summary>
        /// Only announces that clustering has begun; the stored cluster list is left untouched
        /// until the end notification arrives.
        /// </summary>
        internal override void OnClusterableIconClusteringBegin(string layerId)
        {
            if (clusteringBeginHandler != null)
            {
                var arg = new FeatureClusteringEventArgs(layerId);
                this.clusteringBeginHandler(this, arg);
            }
        }

        /// <summary>
        /// Sets the features in this collection.
        /// </summary>
        /// <param name="layerId">The layer id.</param>
        /// <param name="json">The json string.</param>
        internal override void OnClusterableIconClusteringEnd(string layerId, string json)
        {
            // Refreshes the cluster list of the layer layerId from the json text, then reports
            // that clustering has finished.
            var layer = this.GetClusterableIconLayer(layerId);
            // The list is cleared before the JSON is parsed, so if deserializing throws, the layer
            // is left with no clusters.
            layer.ClusterCollection.Clusters.Clear();
            // features is the same list instance as esw, so AddRange refills it in place and any
            // code holding that list sees the new clusters; a null result from Deserialize would
            // make AddRange throw ArgumentNullException.
            var features = layer.ClusterCollection.Clusters;
            var updated = JsonHelper.Deserialize<Features.Clusters.Cluster[]>(json);
            features.AddRange(updated);

            // The end handler is raised only after the list is refilled, so handlers can read the
            // new clusters directly.
            if (clusteringEndHandler != null)
            {
                var arg = new FeatureClusteringEventArgs(layerId);
                this.clusteringEndHandler(this, arg);
            }
        }

        /// <summary>
        /// Cluster click: index identifies the cluster and indexes is handed to the event args as
        /// received, together with the converted pointer and map positions.
        /// </summary>
        internal override void OnClusterableIconClusterMouseClick(string layerId, int index, List<int> indexes, double mx, double my, double lat, double lng)
        {
            if (clusterMouseClickHandler != null)
            {
                var point = new Point((int)mx, (int)my);
                var clickPosition = new LatLng(lat, lng);
                this.clusterMouseClickHandler(this, new FeatureClusterMouseClickEventArgs(layerId, index, indexes, point, clickPosition));
            }
        }

        /// <summary>
        /// Hover counterpart of the cluster click, raising clusterMouseOverHandler with
        /// FeatureClusterMouseEventArgs.
        /// </summary>
        internal override void OnClusterableIconClusterMouseOver(string layerId, int index, List<int> indexes, double mx, double my, double lat, double lng)
        {
            if (clusterMouseOverHandler != null)
            {
                var point = new Point((int)mx, (int)my);
                var clickPosition = new LatLng(lat, lng);
                this.clusterMouseOverHandler(this, new FeatureClusterMouseEventArgs(layerId, index, indexes, point, clickPosition));
            }
        }
    }
}
