/*
 * The layer registration, the marker leave, click and drag-end hooks and the polyline drag hooks of
 * the Windows Forms feature layer collection: each raises the event of the layer type.
 */
using System.Drawing;
using Calvobex.GoogleMap.Events;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GeoData.Extensions;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection
    {
        protected internal override void AddLayer(IFeatureLayer layer)
        {
            Host.EnsureInitialized();
            featureLayersByName.Add(layer.Id, layer);
        }

        /// <summary>
        /// Builds one FeatureMouseEventArgs and hands it to the mouse-leave handler field chosen by
        /// the layer type. The switch has no default, so a type value that matches no case raises
        /// nothing and returns quietly. A null field means nobody subscribed, and the
        /// null-conditional call then skips it.
        /// </summary>
        internal override void OnMarkerMouseLeave(EFeatureLayerType type, string layerId, int index, double x, double y, double lat, double lng)
        {
            // The casts to int truncate toward zero rather than round. For example, x = 12.9 and y
            // = -3.7 give Point(12, -3). Latitude and longitude stay as doubles inside LatLng.
            var args = new FeatureMouseEventArgs(layerId, index, new Point((int)x, (int)y), new LatLng(lat, lng));
            switch (type)
            {
                case EFeatureLayerType.Icon:
                    // The null-conditional reads the field once and invokes that same snapshot. If
                    // another thread removes the last handler between check and call, this line
                    // cannot fail with a null delegate.
                    iconMouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableIcon:
                    clusterableIconMouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.CharPin:
                    charPinMouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableCharPin:
                    clusterableCharPinMouseLeaveHandler?.Invoke(this, args);
                    break;
                // The dot pin case uses dotPinMouseLeaveHandler, while the double-click and drag
                // phases of dot pins keep separate fields. A leave never reaches
                // DotPinMouseDoubleClick subscribers.
                case EFeatureLayerType.DotPin:
                    dotPinMouseLeaveHandler?.Invoke(this, args);
                    break;
                // Clusterable and plain variants of each marker kind have their own cases and
                // fields. A leave on a clusterable dot pin layer does not reach plain dot pin
                // subscribers, and the reverse also holds.
                case EFeatureLayerType.ClusterableDotPin:
                    clusterableDotPinMouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.IconPin:
                    iconPinMouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableIconPin:
                    clusterableIconPinMouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.TextPin:
                    textPinMouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableTextPin:
                    clusterableTextPinMouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.Pin1:
                    pin1MouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterablePin1:
                    clusterablePin1MouseLeaveDelegate?.Invoke(this, args);
                    break;
                case EFeatureLayerType.Pin2:
                    pin2MouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterablePin2:
                    clusterablePin2MouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.Pin3:
                    Pin3MouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterablePin3:
                    clusterablePin3MouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.Pin4:
                    pin4MouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterablePin4:
                    clusterablePin4MouseLeaveHandler?.Invoke(this, args);
                    break;
            }
        }

        /// <summary>
        /// Works like the leave hook, adding the pressed button to the args and choosing among the
        /// click handler fields by layer type. A type outside the listed cases raises no event.
        /// </summary>
        internal override void OnMarkerMouseClick(EFeatureLayerType type, string layerId, int index, double x, double y, double lat, double lng, int button)
        {
            // The int button is cast straight to MouseButtonOption. A C# enum cast does not check
            // the value, so a number with no named member still arrives in the args as that raw
            // value.
            var args = new FeatureMouseClickEventArgs(layerId, index, new Point((int)x, (int)y), new LatLng(lat, lng), (MouseButtonOption)button);
            // The cases test the same layer types in the same order as the leave hook. A new layer
            // type needs a case here and in the other two marker hooks, or its events stay silent.
            switch (type)
            {
                case EFeatureLayerType.Icon:
                    iconMouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableIcon:
                    clusterableIconMouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.CharPin:
                    charPinMouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableCharPin:
                    clusterableCharPinMouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.DotPin:
                    dotPinMouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableDotPin:
                    clusterableDotPinMouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.IconPin:
                    iconPinMouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableIconPin:
                    clusterableIconPinMouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.TextPin:
                    textPinMouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableTextPin:
                    clusterableTextPinMouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.Pin1:
                    pin1MouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterablePin1:
                    clusterablePin1MouseClickDelegate?.Invoke(this, args);
                    break;
                case EFeatureLayerType.Pin2:
                    pin2MouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterablePin2:
                    clusterablePin2MouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.Pin3:
                    Pin3MouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterablePin3:
                    clusterablePin3MouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.Pin4:
                    pin4MouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterablePin4:
                    clusterablePin4MouseClickHandler?.Invoke(this, args);
                    break;
            }
        }

        /// <summary>
        /// Unlike the leave and click hooks, this hook changes the model before raising anything.
        /// It writes the dropped position into the dragged feature, then invokes the drag-end
        /// handler. Handlers therefore read the new Lat and Lng from the collection, and the stored
        /// position moves even when no handler is attached.
        /// </summary>
        internal override void OnMarkerDragEnd(EFeatureLayerType type, string layerId, int index, double x, double y, double lat, double lng)
        {
            // The point and LatLng are built once, before the switch, and shared by every case.
            // Each case still creates its own FeatureDragEventArgs from them.
            var point = new Point((int)x, (int)y);
            var latLng = new LatLng(lat, lng);
            switch (type)
            {
                case EFeatureLayerType.Icon:
                    {
                        // The layer is found by layerId and the feature by its index within
                        // IconCollection. Lat and Lng are set on that feature object, not on a
                        // copy held by the args.
                        var feature = this.GetIconLayer(layerId).IconCollection[index];
                        // Latitude is assigned before longitude, and both writes finish before the
                        // handler runs. A handler never sees the feature with only one coordinate
                        // updated by this call.
                        feature.Lat = lat;
                        feature.Lng = lng;
                        iconDragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterableIcon:
                    {
                        // The clusterable icon layer is looked up with its own getter, but it
                        // exposes its features through IconCollection like the plain icon layer.
                        // The pin layers below use MarkerCollection instead.
                        var feature = this.GetClusterableIconLayer(layerId).IconCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        clusterableIconDragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.CharPin:
                    {
                        // From this case on, the marker-style layers reach their features through
                        // MarkerCollection. Otherwise each case follows the same steps as the icon
                        // cases: look up, assign Lat and Lng, then raise the event.
                        var feature = this.GetCharPinLayer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        charPinDragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterableCharPin:
                    {
                        var feature = this.GetClusterableCharPinLayer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        clusterableCharPinDragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.DotPin:
                    {
                        // The dot pin feature is updated before the event is raised. After that,
                        // subscribers to DotPinDragEnd run, because its accessors maintain
                        // dotPinDragEndHandler.
                        var feature = this.GetDotPinLayer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        // A handler here receives layerId and index rather than the feature
                        // itself. To read the updated coordinates, it can look the feature up
                        // again through the same layer and index used above.
                        dotPinDragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterableDotPin:
                    {
                        // Clusterable dot pins follow the same update-then-raise order but use
                        // their own layer getter and handler field. Their drag end does not reach
                        // DotPinDragEnd subscribers.
                        var feature = this.GetClusterableDotPinLayer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        clusterableDotPinDragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.IconPin:
                    {
                        var feature = this.GetIconPinLayer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        iconPinDragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterableIconPin:
                    {
                        var feature = this.GetClusterableIconPinLayer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        dragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.TextPin:
                    {
                        var feature = this.GetTextPinLayer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        textPinDragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterableTextPin:
                    {
                        var feature = this.GetClusterableTextPinLayer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        clusterableTextPinDragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.Pin1:
                    {
                        var feature = this.GetPin1Layer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        pin1DragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterablePin1:
                    {
                        // Each pin variant, plain or clusterable, repeats the same three steps
                        // against its own getter. A change to one case, such as also updating
                        // another property, has to be made in every case to keep the layer types
                        // consistent.
                        var feature = this.GetClusterablePin1Layer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        clusterablePin1DragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.Pin2:
                    {
                        var feature = this.GetPin2Layer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        pin2DragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterablePin2:
                    {
                        var feature = this.GetClusterablePin2Layer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        PinDragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.Pin3:
                    {
                        var feature = this.GetPin3Layer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        pin3DragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterablePin3:
                    {
                        var feature = this.GetClusterablePin3Layer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        clusterablePin3DragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.Pin4:
                    {
                        var feature = this.GetPin4Layer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        pin4DragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterablePin4:
                    {
                        // This is the last case. A ClusterablePin4 drag end updates the feature
                        // and invokes clusterablePin4DragEndHandler, and a type past this point
                        // falls through the switch with no update.
                        var feature = this.GetClusterablePin4Layer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        clusterablePin4DragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
            }
        }

        /// <summary>
        /// Replaces the stored path of the polyline at index with the path parsed from pathJSON,
        /// then raises the drag-start event. Parsing and SetPath run before the handler, so a parse
        /// exception propagates and no event is raised for that call.
        /// </summary>
        internal override void OnPolylineDragStart(string layerId, int index, double x, double y, double lat, double lng, string pathJSON)
        {
            // The whole path is replaced, not merged, so vertices missing from pathJSON are
            // dropped from the stored polyline.
            GetPolylineLayer(layerId).Collection.SetPath(index, PathExtensions.FromJson(pathJSON));
            // The event reports one point and one LatLng built from x, y, lat and lng, using the
            // same int truncation as the marker hooks. The path itself is not in the args, so
            // handlers must read it from the layer's collection.
            polylineDragStartHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, new Point((int)x, (int)y), new LatLng(lat, lng)));
        }

        /// <summary>
        /// Runs the same replace-then-raise steps as drag start. It is called for the in-between
        /// phase, so the stored path follows the drag step by step whether or not anyone
        /// subscribed.
        /// </summary>
        internal override void OnPolylineDrag(string layerId, int index, double x, double y, double lat, double lng, string pathJSON)
        {
            GetPolylineLayer(layerId).Collection.SetPath(index, PathExtensions.FromJson(pathJSON));
            polylineDragHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, new Point((int)x, (int)y), new LatLng(lat, lng)));
        }

        /// <summary>
        /// Final phase: the path from pathJSON is stored before polylineDragEndHandler runs. The
        /// collection ends up holding the dropped shape.
        /// </summary>
        internal override void OnPolylineDragEnd(string layerId, int index, double x, double y, double lat, double lng, string pathJSON)
        {
            GetPolylineLayer(layerId).Collection.SetPath(index, PathExtensions.FromJson(pathJSON));
            polylineDragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, new Point((int)x, (int)y), new LatLng(lat, lng)));
        }

        /// <summary>
        /// Sends the removed layer's id to the host through Host.InvokeMember, wrapped as a
        /// one-element argument array. The member name comes from StringDecryptor.DecryptString.
        /// Polyline, polygon, heatmap, circle and rectangle removal all pass it the same arguments.
        /// </summary>
        private void OnPolylineLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60845), new object[] { layerId });
        private void OnPolygonLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60845), new object[] { layerId });
        private void OnHeatmapLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60845), new object[] { layerId });
        private void OnCircleLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60845), new object[] { layerId });
        private void OnRectangleLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60845), new object[] { layerId });
        /// <summary>
        /// The marker layer removals split into two groups by the number passed to
        /// StringDecryptor.DecryptString. Non-clusterable kinds pass 63578, as here for char pins.
        /// </summary>
        private void OnCharPinLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layerId });
        /// <summary>
        /// Each clusterable marker kind passes 60749 instead, so clusterable and plain layers of
        /// the same kind use different member names when removed.
        /// </summary>
        private void OnClusterableCharPinLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layerId });
        private void OnDotPinLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layerId });
        private void OnClusterableDotPinLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layerId });
        private void OnIconPinLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layerId });
        private void OnClusterableIconPinLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layerId });
        private void OnTextPinLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layerId });
        private void OnClusterableTextPinLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layerId });
        private void OnPin1LayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layerId });
        private void OnClusterablePin1LayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layerId });
        private void OnPin2LayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layerId });
        private void OnClusterablePin2LayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layerId });
        private void OnPin3LayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layerId });
        private void OnClusterablePin3LayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layerId });
        private void OnPin4LayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layerId });
        private void OnClusterablePin4LayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layerId });
        /// <summary>
        /// The plain icon layer is in the non-clusterable group and passes 63578, like the plain
        /// pin kinds.
        /// </summary>
        private void OnIconLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layerId });
        /// <summary>
        /// The clusterable icon layer passes 60749, matching the other clusterable kinds.
        /// </summary>
        private void OnClusterableIconLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layerId });
    }
}
