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

        internal override void OnMarkerMouseLeave(EFeatureLayerType type, string layerId, int index, double x, double y, double lat, double lng)
        {
            var args = new FeatureMouseEventArgs(layerId, index, new Point((int)x, (int)y), new LatLng(lat, lng));
            switch (type)
            {
                case EFeatureLayerType.Icon:
                    featureMouseHandler2?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableIcon:
                    featureMouseHandler4?.Invoke(this, args);
                    break;
                case EFeatureLayerType.CharPin:
                    charPinMouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableCharPin:
                    clusterableCharPinMouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.DotPin:
                    dotPinMouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableDotPin:
                    featureMouseHandler20?.Invoke(this, args);
                    break;
                case EFeatureLayerType.IconPin:
                    featureMouseHandler22?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableIconPin:
                    featureMouseHandler24?.Invoke(this, args);
                    break;
                case EFeatureLayerType.TextPin:
                    featureMouseHandler26?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableTextPin:
                    clusterableTextPinMouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.Pin1:
                    featureMouseHandler30?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterablePin1:
                    clusterablePin1MouseLeaveDelegate?.Invoke(this, args);
                    break;
                case EFeatureLayerType.Pin2:
                    featureMouseHandler34?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterablePin2:
                    featureMouseHandler36?.Invoke(this, args);
                    break;
                case EFeatureLayerType.Pin3:
                    Pin3MouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterablePin3:
                    clusterablePin3MouseLeaveHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.Pin4:
                    featureMouseHandler42?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterablePin4:
                    featureMouseHandler44?.Invoke(this, args);
                    break;
            }
        }

        internal override void OnMarkerMouseClick(EFeatureLayerType type, string layerId, int index, double x, double y, double lat, double lng, int button)
        {
            var args = new FeatureMouseClickEventArgs(layerId, index, new Point((int)x, (int)y), new LatLng(lat, lng), (MouseButtonOption)button);
            switch (type)
            {
                case EFeatureLayerType.Icon:
                    featureMouseClickHandler1?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableIcon:
                    featureMouseClickHandler2?.Invoke(this, args);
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
                    featureMouseClickHandler10?.Invoke(this, args);
                    break;
                case EFeatureLayerType.IconPin:
                    featureMouseClickHandler11?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableIconPin:
                    featureMouseClickHandler12?.Invoke(this, args);
                    break;
                case EFeatureLayerType.TextPin:
                    featureMouseClickHandler13?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterableTextPin:
                    clusterableTextPinMouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.Pin1:
                    featureMouseClickHandler15?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterablePin1:
                    clusterablePin1MouseClickDelegate?.Invoke(this, args);
                    break;
                case EFeatureLayerType.Pin2:
                    featureMouseClickHandler17?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterablePin2:
                    featureMouseClickHandler18?.Invoke(this, args);
                    break;
                case EFeatureLayerType.Pin3:
                    Pin3MouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterablePin3:
                    clusterablePin3MouseClickHandler?.Invoke(this, args);
                    break;
                case EFeatureLayerType.Pin4:
                    featureMouseClickHandler21?.Invoke(this, args);
                    break;
                case EFeatureLayerType.ClusterablePin4:
                    featureMouseClickHandler22?.Invoke(this, args);
                    break;
            }
        }

        internal override void OnMarkerDragEnd(EFeatureLayerType type, string layerId, int index, double x, double y, double lat, double lng)
        {
            var point = new Point((int)x, (int)y);
            var latLng = new LatLng(lat, lng);
            switch (type)
            {
                case EFeatureLayerType.Icon:
                    {
                        var feature = this.GetIconLayer(layerId).IconCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        featureDragHandler3?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterableIcon:
                    {
                        var feature = this.GetClusterableIconLayer(layerId).IconCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        featureDragHandler6?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.CharPin:
                    {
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
                        var feature = this.GetDotPinLayer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        dotPinDragEndHandler?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterableDotPin:
                    {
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
                        featureDragHandler33?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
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
                        featureDragHandler39?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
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
                        featureDragHandler45?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterablePin1:
                    {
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
                        dragEndHandler2?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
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
                        dragEndHandler3?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterablePin3:
                    {
                        var feature = this.GetClusterablePin3Layer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        dragEndHandler4?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.Pin4:
                    {
                        var feature = this.GetPin4Layer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        dragEndHandler5?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
                case EFeatureLayerType.ClusterablePin4:
                    {
                        var feature = this.GetClusterablePin4Layer(layerId).MarkerCollection[index];
                        feature.Lat = lat;
                        feature.Lng = lng;
                        featureDragHandler66?.Invoke(this, new FeatureDragEventArgs(layerId, index, point, latLng));
                    }
                    break;
            }
        }

        internal override void OnPolylineDragStart(string layerId, int index, double x, double y, double lat, double lng, string pathJSON)
        {
            GetPolylineLayer(layerId).Collection.SetPath(index, PathExtensions.FromJson(pathJSON));
            featureDragHandler7?.Invoke(this, new FeatureDragEventArgs(layerId, index, new Point((int)x, (int)y), new LatLng(lat, lng)));
        }

        internal override void OnPolylineDrag(string layerId, int index, double x, double y, double lat, double lng, string pathJSON)
        {
            GetPolylineLayer(layerId).Collection.SetPath(index, PathExtensions.FromJson(pathJSON));
            featureDragHandler8?.Invoke(this, new FeatureDragEventArgs(layerId, index, new Point((int)x, (int)y), new LatLng(lat, lng)));
        }

        internal override void OnPolylineDragEnd(string layerId, int index, double x, double y, double lat, double lng, string pathJSON)
        {
            GetPolylineLayer(layerId).Collection.SetPath(index, PathExtensions.FromJson(pathJSON));
            featureDragHandler9?.Invoke(this, new FeatureDragEventArgs(layerId, index, new Point((int)x, (int)y), new LatLng(lat, lng)));
        }

        private void OnPolylineLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60845), new object[] { layerId });
        private void OnPolygonLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60845), new object[] { layerId });
        private void OnHeatmapLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60845), new object[] { layerId });
        private void OnCircleLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60845), new object[] { layerId });
        private void OnRectangleLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60845), new object[] { layerId });
        private void OnCharPinLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layerId });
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
        private void OnIconLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layerId });
        private void OnClusterableIconLayerRemoved(string layerId) => Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layerId });
    }
}
