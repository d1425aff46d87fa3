/*
 * Turns cluster callbacks into public events and returns layers by id. Each cluster mouse method
 * converts raw screen and geographic doubles into a Point and a LatLng, wraps them with the layer
 * id, cluster count and pin fill colours in event args, and raises one event. OnClusterablePin4ClusteringBegin
 * and OnClusterablePin4ClusteringEnd raise the clustering begin and end events. Between those two
 * events, the clustering result for a ClusterablePin4Layer is loaded from JSON. The layer getters
 * all read the shared featureLayersByName lookup and cast the entry to the requested layer type.
 */
namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using Events.WindowsFoms;
    using FeatureLayers.MarkerLayers.Legacy;
    using FeatureLayers.MarkerLayers.PinLayers;
    using GeoData;

    /// <summary>
    ///     Represents a collection of feature layers.
    /// </summary>
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Raises clusterMouseDown with the cluster's layer id, count, fill colours and positions.
        /// When no handler is attached, no Point, LatLng or event args are built, so the cost of
        /// the call is just the null check.
        /// </summary>
        internal override void OnClusterablePin3ClusterMouseOver(string layerId, int clusterIndex, List<int> markerIndexes, double screenX, double screenY, double geoX, double geoY)
        {
            {
                if (clusterMouseDown != null)
                {
                    // The casts to int truncate toward zero rather than round: screenX 12.9 and
                    // screenY -3.7 give Point(12, -3). The other cluster mouse methods use the
                    // same conversion.
                    Point pos = new Point((int)screenX, (int)screenY);
                    // geoX and geoY go to the LatLng constructor in that order, unchanged. The
                    // other cluster mouse methods build their LatLng the same way.
                    LatLng loc = new LatLng(geoX, geoY);
                    clusterMouseDown(this, new FeatureClusterMouseEventArgs(layerId, clusterIndex, markerIndexes, pos, loc));
                }
                return;
            }
        }

        /// <summary>
        /// Same steps as OnClusterablePin3ClusterMouseOver, but raises clusterablePin3ClusterMouseLeaveHandler. The event args
        /// type is FeatureClusterMouseEventArgs, shared with mouse down and mouse enter.
        /// </summary>
        internal override void OnClusterablePin3ClusterMouseLeave(string layerId, int clusterIndex, List<int> markerIndexes, double screenX, double screenY, double geoX, double geoY)
        {

            {
                if (clusterablePin3ClusterMouseLeaveHandler != null)
                {
                    Point pos = new Point((int)screenX, (int)screenY);
                    LatLng loc = new LatLng(geoX, geoY);
                    clusterablePin3ClusterMouseLeaveHandler(this, new FeatureClusterMouseEventArgs(layerId, clusterIndex, markerIndexes, pos, loc));
                }
                return;
            }
        }

        /// <summary>
        /// Does not clear anything itself. The body only raises clusterablePin4ClusteringBeginHandler with a
        /// FeatureClusteringEventArgs that carries the layer id and no cluster data.
        /// </summary>
        internal override void OnClusterablePin4ClusteringBegin(string layerId)
        {
            {
                // With no subscriber, the method returns without creating event args.
                if (clusterablePin4ClusteringBeginHandler == null)
                    return;

                clusterablePin4ClusteringBeginHandler(this, new FeatureClusteringEventArgs(layerId));
            }
        }

        /// <summary>
        /// Replaces the stored clusters of one ClusterablePin4Layer with clusters deserialized from
        /// resultString, then raises clusterablePin4ClusteringEndHandler. The layer comes from
        /// GetClusterablePin4Layer. If the entry under layerId is some other layer type, the cast
        /// there throws InvalidCastException before anything is cleared.
        /// </summary>
        internal override void OnClusterablePin4ClusteringEnd(string layerId, string resultString)
        {
            var cpin2Layer = GetClusterablePin4Layer(layerId);
            // Clearing first makes each result replace the previous one instead of adding to it.
            // The clear happens before deserializing, so a failure in JsonHelper.Deserialize
            // leaves the layer with no clusters rather than the old ones.
            cpin2Layer.ClusterCollection.Clusters.Clear();

            // clusters refers to the same list that was just cleared, so AddRange below fills the
            // layer's own ClusterCollection.
            List<Features.Clusters.Cluster> clusters = cpin2Layer.ClusterCollection.Clusters;
            // If the deserialized array is null, AddRange throws ArgumentNullException and the
            // list stays empty. An empty array also leaves it empty, but the end event is still
            // raised.
            var clusterArray = JsonHelper.Deserialize<Features.Clusters.Cluster[]>(resultString);
            {
                clusters.AddRange(clusterArray);

                // The end event is raised only after the new clusters are in the list. Handlers
                // that read the layer's ClusterCollection therefore see the loaded result.
                if (clusterablePin4ClusteringEndHandler == null)
                    return;

                clusterablePin4ClusteringEndHandler(this, new FeatureClusteringEventArgs(layerId));
            }
        }

        /// <summary>
        /// Same conversion of positions as the other cluster mouse methods. It builds
        /// FeatureClusterMouseClickEventArgs instead of FeatureClusterMouseEventArgs, so click
        /// handlers receive a separate args type.
        /// </summary>
        internal override void OnClusterablePin4ClusterMouseClick(string layerId, int clusterIndex, List<int> markerIndexes, double screenX, double screenY, double geoX, double geoY)
        {
            {
                if (clusterClickHandler != null)
                {
                    Point pos = new Point((int)screenX, (int)screenY);
                    LatLng loc = new LatLng(geoX, geoY);
                    clusterClickHandler(this, new FeatureClusterMouseClickEventArgs(layerId, clusterIndex, markerIndexes, pos, loc));
                }
                return;
            }
        }

        /// <summary>
        /// Raises clusterMouseEnter with FeatureClusterMouseEventArgs built from the same arguments
        /// and conversions as the mouse down method.
        /// </summary>
        internal override void OnClusterablePin4ClusterMouseOver(string layerId, int clusterIndex, List<int> markerIndexes, double screenX, double screenY, double geoX, double geoY)
        {

            {
                if (clusterMouseEnter != null)
                {
                    Point pos = new Point((int)screenX, (int)screenY);
                    LatLng loc = new LatLng(geoX, geoY);
                    clusterMouseEnter(this, new FeatureClusterMouseEventArgs(layerId, clusterIndex, markerIndexes, pos, loc));
                }
                return;
            }
        }

        /// <summary>
        /// Raises clusterLeaveHandler. This is a different handler field from
        /// clusterablePin3ClusterMouseLeaveHandler in OnClusterablePin3ClusterMouseLeave, so the two methods notify separate
        /// subscribers.
        /// </summary>
        internal override void OnClusterablePin4ClusterMouseLeave(string layerId, int clusterIndex, List<int> markerIndexes, double screenX, double screenY, double geoX, double geoY)
        {

            {
                if (clusterLeaveHandler != null)
                {
                    Point pos = new Point((int)screenX, (int)screenY);
                    LatLng loc = new LatLng(geoX, geoY);
                    clusterLeaveHandler(this, new FeatureClusterMouseEventArgs(layerId, clusterIndex, markerIndexes, pos, loc));
                }
                return;
            }
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override CharPinLayer GetCharPinLayer(string layerId)
        {
            // Every getter below indexes featureLayersByName with the id and applies a direct
            // cast. An entry of a different type makes the cast throw InvalidCastException, and a
            // null entry is returned as null.
            return (CharPinLayer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override ClusterableCharPinLayer GetClusterableCharPinLayer(string layerId)
        {
            // The clusterable getters cast to the clusterable type. A plain CharPinLayer stored
            // under this id would fail the cast here even though GetCharPinLayer accepts it.
            return (ClusterableCharPinLayer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override DotPinLayer GetDotPinLayer(string layerId)
        {
            return (DotPinLayer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override ClusterableDotPinLayer GetClusterableDotPinLayer(string layerId)
        {
            // Callers must know the layer's type in advance, because the getter does no type test
            // before casting.
            return (ClusterableDotPinLayer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override IconPinLayer GetIconPinLayer(string layerId)
        {
            return (IconPinLayer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override ClusterableIconPinLayer GetClusterableIconPinLayer(string layerId)
        {
            return (ClusterableIconPinLayer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override TextPinLayer GetTextPinLayer(string layerId)
        {
            return (TextPinLayer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override ClusterableTextPinLayer GetClusterableTextPinLayer(string layerId)
        {
            return (ClusterableTextPinLayer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override IconLayer GetIconLayer(string layerId)
        {
            // Same lookup and cast as the pin getters. Icon layers share featureLayersByName with
            // pin, shape and heatmap layers, so one id maps to one layer of one type.
            return (IconLayer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override ClusterableIconLayer GetClusterableIconLayer(string layerId)
        {
            return (ClusterableIconLayer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override PolylineLayer GetPolylineLayer(string layerId)
        {
            return (PolylineLayer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override PolygonLayer GetPolygonLayer(string layerId)
        {
            return (PolygonLayer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override HeatmapLayer GetHeatmapLayer(string layerId)
        {
            // Returns the stored layer object itself, so changes a caller makes to the returned
            // HeatmapLayer affect the collection's layer.
            return (HeatmapLayer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override CircleLayer GetCircleLayer(string layerId)
        {
            return (CircleLayer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override RectangleLayer GetRectangleLayer(string layerId)
        {
            return (RectangleLayer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override Pin1Layer GetPin1Layer(string layerId)
        {
            return (Pin1Layer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override ClusterablePin1Layer GetClusterablePin1Layer(string layerId)
        {
            // Same lookup and cast as the other clusterable getters.
            return (ClusterablePin1Layer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override Pin2Layer GetPin2Layer(string layerId)
        {
            return (Pin2Layer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override ClusterablePin2Layer GetClusterablePin2Layer(string layerId)
        {
            return (ClusterablePin2Layer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override Pin3Layer GetPin3Layer(string layerId)
        {
            return (Pin3Layer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override ClusterablePin3Layer GetClusterablePin3Layer(string layerId)
        {
            return (ClusterablePin3Layer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override Pin4Layer GetPin4Layer(string layerId)
        {
            return (Pin4Layer)featureLayersByName[layerId];
        }

        /// <remarks>
        ///     Adding this entity will make it as an indicator that this class is one of the custom layer collection supported in
        ///     this lib.
        /// </remarks>
        public override ClusterablePin4Layer GetClusterablePin4Layer(string layerId)
        {
            // OnClusterablePin4ClusteringEnd depends on this getter. Loading clustering results
            // therefore works only for layers stored as ClusterablePin4Layer.
            return (ClusterablePin4Layer)featureLayersByName[layerId];
        }
    }
}
