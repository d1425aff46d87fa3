/*
 * Turns clustering and cluster-mouse notifications for the clusterable text pin and numbered pin
 * layers into routed events raised on map, and looks up registered layers by id. The
 * clustering-end handlers find their layer through the typed getters below, replace its cluster
 * list with clusters deserialized from JSON, and only then raise the end event; the begin handlers
 * raise their event and store nothing. Mouse handlers build a whole-pixel Point and a LatLng and
 * pass them, with the cluster index and the indices it groups, into the routed event. AddLayer
 * stores a layer in featureLayers, which every getter reads by id and casts to the requested type.
 */
using Calvobex.GoogleMap.Features.Clusters;
using Calvobex.GoogleMap.GeoData;

using System.Collections.Generic;
using System.Windows;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;
using Calvobex.GoogleMap.FeatureLayers.Events.Wpf;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.Wpf
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Refreshes the stored clusters of a clusterable text pin layer from clustersJson, then
        /// raises ClusterableTextPinClusteringEndEvent, so handlers of that event read the new
        /// clusters from the layer.
        /// </summary>
        internal override void OnClusterableTextPinClusteringEnd(string layerId, string clustersJson)
        {
            // The getter casts the stored entry, so a layerId registered under another layer type
            // throws InvalidCastException here, before any cluster is touched.
            var layer = GetClusterableTextPinLayer(layerId);
            layer.ClusterCollection.Clusters.Clear();
            // Clear runs before clustersJson is deserialized, so if deserialization throws, the
            // layer is left with no clusters and no end event is raised.
            layer.ClusterCollection.Clusters.AddRange(JsonHelper.Deserialize<Features.Clusters.Cluster[]>(clustersJson)); //reset cluster collection
            map.RaiseEvent(
                new FeatureClusteringRoutedEventArgs(layerId, ClusterableTextPinClusteringEndEvent));
        }

        /// <summary>
        /// Raises the click event for one cluster; clusterIndex and clusteredIndices are passed
        /// through unchecked and nothing is stored.
        /// </summary>
        internal override void OnClusterableTextPinClusterMouseClick(string layerId, int clusterIndex, List<int> clusteredIndices, double left, double top, double latitude, double longitude)
        {
            // The int casts truncate toward zero: left = 40.9, top = -0.5 gives Point(40, 0), and
            // every handler in this class drops fractional pixels the same way.
            var point = new Point((int)left, (int)top);
            var latLng = new LatLng(latitude, longitude);
            map.RaiseEvent(
                new FeatureClusterMouseClickRoutedEventArgs(layerId, clusterIndex, clusteredIndices, point, latLng, ClusterableTextPinClusterMouseClickEvent));
        }

        /// <summary>
        /// Raises the begin event only; the layer's clusters keep their previous contents until the
        /// matching end handler replaces them.
        /// </summary>
        internal override void OnClusterablePin1ClusteringBegin(string layerId)
        {
            map.RaiseEvent(new FeatureClusteringRoutedEventArgs(layerId, ClusterablePin1ClusteringBeginEvent));
        }

        /// <summary>
        /// Same sequence as the text pin end handler: look the layer up by id, replace its
        /// clusters, then raise ClusterablePin1ClusteringEndEvent.
        /// </summary>
        internal override void OnClusterablePin1ClusteringEnd(string layerId, string clustersJson)
        {
            var layer = GetClusterablePin1Layer(layerId);
            layer.ClusterCollection.Clusters.Clear();
            layer.ClusterCollection.Clusters.AddRange(JsonHelper.Deserialize<Features.Clusters.Cluster[]>(clustersJson)); //reset cluster collection

            map.RaiseEvent(
                new FeatureClusteringRoutedEventArgs(layerId, ClusterablePin1ClusteringEndEvent));
        }

        /// <summary>
        /// Click handlers wrap their data in FeatureClusterMouseClickRoutedEventArgs, while the
        /// leave and over handlers pass the same arguments in FeatureClusterMouseRoutedEventArgs.
        /// </summary>
        internal override void OnClusterablePin1ClusterMouseClick(string layerId, int clusterIndex, List<int> clusteredIndices, double left, double top, double latitude, double longitude)
        {
            var point = new Point((int)left, (int)top);
            var latLng = new LatLng(latitude, longitude);
            map.RaiseEvent(
                new FeatureClusterMouseClickRoutedEventArgs(layerId, clusterIndex, clusteredIndices, point, latLng, ClusterablePin1ClusterMouseClickEvent));
        }

        /// <summary>
        /// Raises ClusterablePin1ClusterMouseLeaveEvent, with the position truncated to whole
        /// pixels as in the click handler.
        /// </summary>
        internal override void OnClusterablePin1ClusterMouseLeave(string layerId, int clusterIndex, List<int> clusteredIndices, double left, double top, double latitude, double longitude)
        {
            var point = new Point((int)left, (int)top);
            var latLng = new LatLng(latitude, longitude);
            map.RaiseEvent(
                new FeatureClusterMouseRoutedEventArgs(layerId, clusterIndex, clusteredIndices, point, latLng, ClusterablePin1ClusterMouseLeaveEvent));
        }

        /// <summary>
        /// Raises ClusterablePin2ClusteringBeginEvent without touching the stored clusters.
        /// </summary>
        internal override void OnClusterablePin2ClusteringBegin(string layerId)
        {
            map.RaiseEvent(new FeatureClusteringRoutedEventArgs(layerId, ClusterablePin2ClusteringBeginEvent));
        }

        /// <summary>
        /// Replaces the Pin2 layer's clusters, then raises the end event; a failing deserialization
        /// leaves the list empty and raises nothing.
        /// </summary>
        internal override void OnClusterablePin2ClusteringEnd(string layerId, string clustersJson)
        {
            var layer = GetClusterablePin2Layer(layerId);
            layer.ClusterCollection.Clusters.Clear();
            layer.ClusterCollection.Clusters.AddRange(JsonHelper.Deserialize<Features.Clusters.Cluster[]>(clustersJson)); //reset cluster collection

            map.RaiseEvent(
                new FeatureClusteringRoutedEventArgs(layerId, ClusterablePin2ClusteringEndEvent));
        }

        internal override void OnClusterablePin2ClusterMouseClick(string layerId, int clusterIndex, List<int> clusteredIndices, double left, double top, double latitude, double longitude)
        {
            var point = new Point((int)left, (int)top);
            var latLng = new LatLng(latitude, longitude);
            map.RaiseEvent(
                new FeatureClusterMouseClickRoutedEventArgs(layerId, clusterIndex, clusteredIndices, point, latLng, ClusterablePin2ClusterMouseClickEvent));
        }

        /// <summary>
        /// Raises the over event for a Pin2 cluster; no state is changed.
        /// </summary>
        internal override void OnClusterablePin2ClusterMouseOver(string layerId, int clusterIndex, List<int> clusteredIndices, double left, double top, double latitude, double longitude)
        {
            var point = new Point((int)left, (int)top);
            var latLng = new LatLng(latitude, longitude);
            map.RaiseEvent(
                new FeatureClusterMouseRoutedEventArgs(layerId, clusterIndex, clusteredIndices, point, latLng, ClusterablePin2ClusterMouseOverEvent));
        }

        internal override void OnClusterablePin3ClusteringBegin(string layerId)
        {
            map.RaiseEvent(new FeatureClusteringRoutedEventArgs(layerId, ClusterablePin3ClusteringBeginEvent));
        }

        /// <summary>
        /// Pin3 form of the clustering-end sequence; handlers of ClusterablePin3ClusteringEndEvent
        /// see the clusters already replaced.
        /// </summary>
        internal override void OnClusterablePin3ClusteringEnd(string layerId, string clustersJson)
        {
            var layer = GetClusterablePin3Layer(layerId);
            layer.ClusterCollection.Clusters.Clear();
            layer.ClusterCollection.Clusters.AddRange(JsonHelper.Deserialize<Features.Clusters.Cluster[]>(clustersJson)); //reset cluster collection

            map.RaiseEvent(
                new FeatureClusteringRoutedEventArgs(layerId, ClusterablePin3ClusteringEndEvent));
        }

        internal override void OnClusterablePin3ClusterMouseClick(string layerId, int clusterIndex, List<int> clusteredIndices, double left, double top, double latitude, double longitude)
        {
            var point = new Point((int)left, (int)top);
            var latLng = new LatLng(latitude, longitude);
            map.RaiseEvent(
                new FeatureClusterMouseClickRoutedEventArgs(layerId, clusterIndex, clusteredIndices, point, latLng, ClusterablePin3ClusterMouseClickEvent));
        }

        /// <summary>
        /// Leave event for a Pin3 cluster, raised with the same point and LatLng conversion as the
        /// click handler.
        /// </summary>
        internal override void OnClusterablePin3ClusterMouseLeave(string layerId, int clusterIndex, List<int> clusteredIndices, double left, double top, double latitude, double longitude)
        {
            var point = new Point((int)left, (int)top);
            var latLng = new LatLng(latitude, longitude);
            map.RaiseEvent(
                new FeatureClusterMouseRoutedEventArgs(layerId, clusterIndex, clusteredIndices, point, latLng, ClusterablePin3ClusterMouseLeaveEvent));
        }

        internal override void OnClusterablePin4ClusteringBegin(string layerId)
        {
            map.RaiseEvent(new FeatureClusteringRoutedEventArgs(layerId, ClusterablePin4ClusteringBeginEvent));
        }

        /// <summary>
        /// Pin4 form of the clustering-end sequence, with the same clear-then-fill order and the
        /// same behaviour when deserialization fails.
        /// </summary>
        internal override void OnClusterablePin4ClusteringEnd(string layerId, string clustersJson)
        {
            var layer = GetClusterablePin4Layer(layerId);
            layer.ClusterCollection.Clusters.Clear();
            layer.ClusterCollection.Clusters.AddRange(JsonHelper.Deserialize<Features.Clusters.Cluster[]>(clustersJson)); //reset cluster collection

            map.RaiseEvent(
                new FeatureClusteringRoutedEventArgs(layerId, ClusterablePin4ClusteringEndEvent));
        }

        internal override void OnClusterablePin4ClusterMouseClick(string layerId, int clusterIndex, List<int> clusteredIndices, double left, double top, double latitude, double longitude)
        {
            var point = new Point((int)left, (int)top);
            var latLng = new LatLng(latitude, longitude);
            map.RaiseEvent(
                new FeatureClusterMouseClickRoutedEventArgs(layerId, clusterIndex, clusteredIndices, point, latLng, ClusterablePin4ClusterMouseClickEvent));
        }

        /// <summary>
        /// Over event for a Pin4 cluster; nothing is stored.
        /// </summary>
        internal override void OnClusterablePin4ClusterMouseOver(string layerId, int clusterIndex, List<int> clusteredIndices, double left, double top, double latitude, double longitude)
        {
            var point = new Point((int)left, (int)top);
            var latLng = new LatLng(latitude, longitude);
            map.RaiseEvent(
                new FeatureClusterMouseRoutedEventArgs(layerId, clusterIndex, clusteredIndices, point, latLng, ClusterablePin4ClusterMouseOverEvent));
        }

        /// <summary>
        /// Stores layer under its Id, then makes a host call carrying that id and the integer value
        /// of its FeatureLayerType.
        /// </summary>
        protected internal override void AddLayer(IFeatureLayer layer)
        {
            // Host initialization is checked before anything is stored, so a failure here leaves
            // featureLayers unchanged.
            Host.EnsureInitialized();
            featureLayers.Add(layer.Id, layer);
            // The layer is already in featureLayers at this point, so if this host call throws,
            // the layer stays registered.
            Host.InvokeMember("LAYER ({0}, {1}) was not added. IF YOU WANT TO USE FEATURE LAYER, PLEASE USE IT AS A TYPE INTRODUCED IN Calvobex.GoogleMap.FeatureLayers.Interfaces!", new object[] { layer.Id, (int)layer.FeatureLayerType });
        }

        /// <summary>
        /// Each getter reads the entry stored under layerId and casts it; an entry of a different
        /// layer type throws InvalidCastException instead of yielding null.
        /// </summary>
        public override CharPinLayer GetCharPinLayer(string layerId) => (CharPinLayer)featureLayers[layerId];

        public override ClusterableCharPinLayer GetClusterableCharPinLayer(string layerId) => (ClusterableCharPinLayer)featureLayers[layerId];


        public override DotPinLayer GetDotPinLayer(string layerId) => (DotPinLayer)featureLayers[layerId];

        public override ClusterableDotPinLayer GetClusterableDotPinLayer(string layerId) => (ClusterableDotPinLayer)featureLayers[layerId];


        public override IconPinLayer GetIconPinLayer(string layerId) => (IconPinLayer)featureLayers[layerId];

        public override ClusterableIconPinLayer GetClusterableIconPinLayer(string layerId) => (ClusterableIconPinLayer)featureLayers[layerId];


        public override TextPinLayer GetTextPinLayer(string layerId) => (TextPinLayer)featureLayers[layerId];

        /// <summary>
        /// OnClusterableTextPinClusteringEnd reaches the layer's ClusterCollection through this
        /// getter.
        /// </summary>
        public override ClusterableTextPinLayer GetClusterableTextPinLayer(string layerId) => (ClusterableTextPinLayer)featureLayers[layerId];


        public override IconLayer GetIconLayer(string layerId) => (IconLayer)featureLayers[layerId];

        public override ClusterableIconLayer GetClusterableIconLayer(string layerId) => (ClusterableIconLayer)featureLayers[layerId];


        public override PolylineLayer GetPolylineLayer(string layerId) => (PolylineLayer)featureLayers[layerId];

        /// <summary>
        /// The polygon drag and editable-change handlers reach the layer whose paths they overwrite
        /// through this cast.
        /// </summary>
        public override PolygonLayer GetPolygonLayer(string layerId) => (PolygonLayer)featureLayers[layerId];

        public override HeatmapLayer GetHeatmapLayer(string layerId) => (HeatmapLayer)featureLayers[layerId];

        /// <summary>
        /// The circle drag and editable-change handlers get the layer whose center and radius they
        /// set through this cast.
        /// </summary>
        public override CircleLayer GetCircleLayer(string layerId) => (CircleLayer)featureLayers[layerId];


        /// <summary>
        /// Like every getter here, it throws on a type mismatch rather than converting the stored
        /// layer.
        /// </summary>
        public override RectangleLayer GetRectangleLayer(string layerId) => (RectangleLayer)featureLayers[layerId];

    }
}
