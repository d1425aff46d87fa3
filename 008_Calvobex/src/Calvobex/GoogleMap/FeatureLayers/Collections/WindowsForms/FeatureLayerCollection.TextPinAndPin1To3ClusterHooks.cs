/*
 * Bridges clustering callbacks from the embedded map into .NET events on this collection. The
 * three …ClusteringBegin overrides raise the clustering-begin event for a feature collection id.
 * The four …ClusteringEnd overrides then empty one layer's cluster list, refill it from a JSON
 * array of ve records, and raise the matching clustering-end event. The …ClusterMouse…
 * overrides turn raw screen coordinates and latitude/longitude into a Point and a LatLng and raise
 * click, hover or leave events for a cluster. Every event is skipped when it has no subscribers,
 * so nothing is built in that case.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using Calvobex.GoogleMap.GeoData;
using dv = System.Drawing;
using ve = Calvobex.GoogleMap.Features.Clusters.Cluster;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Raises the clustering-begin event held in clusterablePin3ClusteringBeginHandler, passing only the
        /// feature collection id. No layer is looked up or changed here; the layer's clusters are
        /// replaced later, in OnClusterablePin3ClusteringEnd.
        /// </summary>
        internal override void OnClusterablePin3ClusteringBegin(string layerId)
        {
            if (!(this.clusterablePin3ClusteringBeginHandler == null))
            {
                this.clusterablePin3ClusteringBeginHandler.Invoke(this, new FeatureClusteringEventArgs(layerId));
            }
        }

        /// <summary>
        /// Same as OnClusterablePin3ClusteringBegin, but for clusterablePin2ClusteringBeginHandler, whose matching refill is
        /// OnClusterablePin2ClusteringEnd.
        /// </summary>
        internal override void OnClusterablePin2ClusteringBegin(string layerId)
        {
            if (!(this.clusterablePin2ClusteringBeginHandler == null))
            {
                this.clusterablePin2ClusteringBeginHandler.Invoke(this, new FeatureClusteringEventArgs(layerId));
            }
        }

        /// <summary>
        /// Same begin notification for clusterablePin1ClusteringBegin, whose matching refill is
        /// OnClusterablePin1ClusteringEnd.
        /// </summary>
        internal override void OnClusterablePin1ClusteringBegin(string layerId)
        {
            if (!(this.clusterablePin1ClusteringBegin == null))
            {
                this.clusterablePin1ClusteringBegin.Invoke(this, new FeatureClusteringEventArgs(layerId));
            }
        }

        /// <summary>
        /// Replaces the cluster list of the pin layer found by GetClusterablePin3Layer and then
        /// raises clusterablePin3ClusteringEndHandler. Subscribers to the end event therefore always see the new
        /// list, never the old one.
        /// </summary>
        internal override void OnClusterablePin3ClusteringEnd(string layerId, string clustersJson)
        {
            var pinLayer = this.GetClusterablePin3Layer(layerId);
            // The list is cleared before the JSON is parsed. If Deserialize throws, the layer is
            // left with no clusters and the end event is not raised.
            pinLayer.ClusterCollection.Clusters.Clear();
            var clusters = pinLayer.ClusterCollection.Clusters;
            // The payload must be a JSON array of ve objects. For example, an array of three
            // elements adds exactly three clusters, and an empty array leaves the list empty.
            var clusterInformation = JsonHelper.Deserialize<ve[]>(clustersJson);
            clusters.AddRange(clusterInformation);
            // The list is rebuilt even when nobody listens; only the event is skipped.
            if (this.clusterablePin3ClusteringEndHandler == null)
            {
                return;
            }

            this.clusterablePin3ClusteringEndHandler.Invoke(this, new FeatureClusteringEventArgs(layerId));
        }

        /// <summary>
        /// Same replace-then-notify steps as OnClusterablePin3ClusteringEnd, using GetClusterablePin2Layer, the
        /// eta list and clusterablePin2ClusteringEndHandler.
        /// </summary>
        internal override void OnClusterablePin2ClusteringEnd(string layerId, string clustersJson)
        {
            var pinLayer = this.GetClusterablePin2Layer(layerId);
            pinLayer.ClusterCollection.Clusters.Clear();
            var clusters = pinLayer.ClusterCollection.Clusters;
            var clusterInformation = JsonHelper.Deserialize<ve[]>(clustersJson);
            clusters.AddRange(clusterInformation);
            if (this.clusterablePin2ClusteringEndHandler == null)
            {
                return;
            }

            this.clusterablePin2ClusteringEndHandler.Invoke(this, new FeatureClusteringEventArgs(layerId));
        }

        /// <summary>
        /// Same steps again, using GetClusterablePin1Layer, the esy list and
        /// clusterablePin1ClusteringEnd.
        /// </summary>
        internal override void OnClusterablePin1ClusteringEnd(string layerId, string clustersJson)
        {
            var pinLayer = this.GetClusterablePin1Layer(layerId);
            pinLayer.ClusterCollection.Clusters.Clear();
            var clusters = pinLayer.ClusterCollection.Clusters;
            var clusterInformation = JsonHelper.Deserialize<ve[]>(clustersJson);
            clusters.AddRange(clusterInformation);
            if (this.clusterablePin1ClusteringEnd == null)
            {
                return;
            }

            this.clusterablePin1ClusteringEnd.Invoke(this, new FeatureClusteringEventArgs(layerId));
        }

        /// <summary>
        /// Same steps for the text pin layer from GetClusterableTextPinLayer, refilling its etm
        /// list and raising clusterableTextPinClusteringEndHandler.
        /// </summary>
        internal override void OnClusterableTextPinClusteringEnd(string layerId, string clustersJson)
        {
            var textPinLayer = this.GetClusterableTextPinLayer(layerId);
            textPinLayer.ClusterCollection.Clusters.Clear();
            var clusters = textPinLayer.ClusterCollection.Clusters;
            var clusterInformation = JsonHelper.Deserialize<ve[]>(clustersJson);
            clusters.AddRange(clusterInformation);
            if (this.clusterableTextPinClusteringEndHandler == null)
            {
                return;
            }

            this.clusterableTextPinClusteringEndHandler.Invoke(this, new FeatureClusteringEventArgs(layerId));
        }

        /// <summary>
        /// Raises the text-pin cluster click event. clusterIndex and markerIndexes are passed
        /// through unchanged, so subscribers receive the same list instance.
        /// </summary>
        internal override void OnClusterableTextPinClusterMouseClick(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lon)
        {
            if (this.clusterableTextPinClusterMouseClickHandler == null)
            {
                return;
            }
            // Latitude comes first here, matching the order of the incoming lat and lon
            // parameters.
            LatLng latLng = new LatLng(lat, lon);
            // The int casts truncate toward zero. For example, x = 12.9 and y = -3.7 become the
            // point (12, -3), so pixels are never rounded.
            dv.Point point = new dv.Point((int)x, (int)y);
            this.clusterableTextPinClusterMouseClickHandler.Invoke(this, new FeatureClusterMouseClickEventArgs(layerId, clusterIndex, markerIndexes, point, latLng));
        }

        /// <summary>
        /// Text-pin cluster hover. Unlike the click methods, it builds FeatureClusterMouseEventArgs
        /// rather than FeatureClusterMouseClickEventArgs, with the same conversions.
        /// </summary>
        internal override void OnClusterableTextPinClusterMouseOver(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lon)
        {
            if (this.clusterableTextPinClusterMouseOverHandler == null)
            {
                return;
            }
            LatLng latLng = new LatLng(lat, lon);
            dv.Point point = new dv.Point((int)x, (int)y);
            this.clusterableTextPinClusterMouseOverHandler.Invoke(this, new FeatureClusterMouseEventArgs(layerId, clusterIndex, markerIndexes, point, latLng));
        }

        /// <summary>
        /// Text-pin cluster leave, built the same way as the hover event.
        /// </summary>
        internal override void OnClusterableTextPinClusterMouseLeave(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lon)
        {
            if (this.clusterableTextPinClusterMouseLeaveHandler == null)
            {
                return;
            }
            LatLng latLng = new LatLng(lat, lon);
            dv.Point point = new dv.Point((int)x, (int)y);
            this.clusterableTextPinClusterMouseLeaveHandler.Invoke(this, new FeatureClusterMouseEventArgs(layerId, clusterIndex, markerIndexes, point, latLng));
        }

        /// <summary>
        /// Click event for clusterablePin1 clusters, using the click-specific argument type.
        /// </summary>
        internal override void OnClusterablePin1ClusterMouseClick(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lon)
        {
            if (this.clusterablePin1ClusterMouseClick == null)
            {
                return;
            }
            LatLng latLng = new LatLng(lat, lon);
            dv.Point point = new dv.Point((int)x, (int)y);
            this.clusterablePin1ClusterMouseClick.Invoke(this, new FeatureClusterMouseClickEventArgs(layerId, clusterIndex, markerIndexes, point, latLng));
        }

        /// <summary>
        /// Hover event for clusterablePin1 clusters, using the same truncating point conversion.
        /// </summary>
        internal override void OnClusterablePin1ClusterMouseOver(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lon)
        {
            if (this.clusterablePin1ClusterMouseOver == null)
            {
                return;
            }
            LatLng latLng = new LatLng(lat, lon);
            dv.Point point = new dv.Point((int)x, (int)y);
            this.clusterablePin1ClusterMouseOver.Invoke(this, new FeatureClusterMouseEventArgs(layerId, clusterIndex, markerIndexes, point, latLng));
        }

        /// <summary>
        /// Leave event for clusterablePin1 clusters, raised through
        /// clusterablePin1ClusterMouseLeaveDelegate.
        /// </summary>
        internal override void OnClusterablePin1ClusterMouseLeave(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lon)
        {
            if (this.clusterablePin1ClusterMouseLeaveDelegate == null)
            {
                return;
            }
            LatLng latLng = new LatLng(lat, lon);
            dv.Point point = new dv.Point((int)x, (int)y);
            this.clusterablePin1ClusterMouseLeaveDelegate.Invoke(this, new FeatureClusterMouseEventArgs(layerId, clusterIndex, markerIndexes, point, latLng));
        }

        /// <summary>
        /// Click event raised through clusterablePin2ClusterMouseClickHandler, with the same argument building as
        /// the other click methods.
        /// </summary>
        internal override void OnClusterablePin2ClusterMouseClick(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lon)
        {
            if (this.clusterablePin2ClusterMouseClickHandler == null)
            {
                return;
            }
            LatLng latLng = new LatLng(lat, lon);
            dv.Point point = new dv.Point((int)x, (int)y);
            this.clusterablePin2ClusterMouseClickHandler.Invoke(this, new FeatureClusterMouseClickEventArgs(layerId, clusterIndex, markerIndexes, point, latLng));
        }

        /// <summary>
        /// Hover event raised through clusterablePin2ClusterMouseOverHandler.
        /// </summary>
        internal override void OnClusterablePin2ClusterMouseOver(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lon)
        {
            if (this.clusterablePin2ClusterMouseOverHandler == null)
            {
                return;
            }
            LatLng latLng = new LatLng(lat, lon);
            dv.Point point = new dv.Point((int)x, (int)y);
            this.clusterablePin2ClusterMouseOverHandler.Invoke(this, new FeatureClusterMouseEventArgs(layerId, clusterIndex, markerIndexes, point, latLng));
        }

        /// <summary>
        /// Leave event raised through clusterablePin2ClusterMouseLeaveHandler.
        /// </summary>
        internal override void OnClusterablePin2ClusterMouseLeave(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lon)
        {
            if (this.clusterablePin2ClusterMouseLeaveHandler == null)
            {
                return;
            }
            LatLng latLng = new LatLng(lat, lon);
            dv.Point point = new dv.Point((int)x, (int)y);
            this.clusterablePin2ClusterMouseLeaveHandler.Invoke(this, new FeatureClusterMouseEventArgs(layerId, clusterIndex, markerIndexes, point, latLng));
        }

        /// <summary>
        /// Click event raised through clusterablePin3ClusterMouseClickHandler, built the same way as
        /// OnClusterablePin2ClusterMouseClick but on a separate event field.
        /// </summary>
        internal override void OnClusterablePin3ClusterMouseClick(string layerId, int clusterIndex, List<int> markerIndexes, double x, double y, double lat, double lon)
        {
            if (this.clusterablePin3ClusterMouseClickHandler == null)
            {
                return;
            }
            LatLng latLng = new LatLng(lat, lon);
            dv.Point point = new dv.Point((int)x, (int)y);
            this.clusterablePin3ClusterMouseClickHandler.Invoke(this, new FeatureClusterMouseClickEventArgs(layerId, clusterIndex, markerIndexes, point, latLng));
        }
    }
}
