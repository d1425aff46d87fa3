/*
 * Looks up the numbered pin layers by id and tears layers down, one at a time or all at once.
 * Remove reads the layer from featureLayers, switches on its FeatureLayerType to cast it and empty
 * its own shape, marker or icon collection, makes a host call through Host.InvokeMember, and only
 * then deletes the entry from featureLayers. RemoveAll feeds every registered id through Remove.
 * The getters use the same cast-on-lookup pattern as the other getters in this class, and the
 * clustering-end handlers reach their layers through the clusterable ones.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;
using Calvobex.GoogleMap.Exceptions;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers;

#endregion

namespace Calvobex.GoogleMap.FeatureLayers.Collections.Wpf
{
    /// <summary>
    /// CALVOBEX 要素标瓣集合类
    /// </summary>
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        #region Methods

        /// <summary>
        /// Gets the pin1 layer.
        /// </summary>
        /// <param name="layerId">The layer id.</param>
        /// <returns></returns>
        public override Pin1Layer GetPin1Layer(string layerId)
        {
            // Casts the stored entry; a layer registered under another type throws
            // InvalidCastException.
            return (Pin1Layer) featureLayers[layerId];
        }

        /// <summary>
        /// Gets the clusterable pin1 layer.
        /// </summary>
        /// <param name="layerId">The layer id.</param>
        /// <returns></returns>
        public override ClusterablePin1Layer GetClusterablePin1Layer(string layerId)
        {
            // OnClusterablePin1ClusteringEnd reaches the layer's ClusterCollection through this
            // getter, so a type mismatch fails before the clusters are cleared.
            return (ClusterablePin1Layer) featureLayers[layerId];
        }

        /// <summary>
        /// Gets the pin2 layer.
        /// </summary>
        /// <param name="layerId">The layer id.</param>
        /// <returns></returns>
        public override Pin2Layer GetPin2Layer(string layerId)
        {
            return (Pin2Layer) featureLayers[layerId];
        }

        /// <summary>
        /// Gets the clusterable pin2 layer.
        /// </summary>
        /// <param name="layerId">The layer id.</param>
        /// <returns></returns>
        public override ClusterablePin2Layer GetClusterablePin2Layer(string layerId)
        {
            // Used by OnClusterablePin2ClusteringEnd in the same way, before its clusters are
            // cleared.
            return (ClusterablePin2Layer) featureLayers[layerId];
        }

        /// <summary>
        /// Gets the pin3 layer.
        /// </summary>
        /// <param name="layerId">The layer id.</param>
        /// <returns></returns>
        public override Pin3Layer GetPin3Layer(string layerId)
        {
            return (Pin3Layer) featureLayers[layerId];
        }

        /// <summary>
        /// Gets the clusterable pin3 layer.
        /// </summary>
        /// <param name="layerId">The layer id.</param>
        /// <returns></returns>
        public override ClusterablePin3Layer GetClusterablePin3Layer(string layerId)
        {
            // Used by OnClusterablePin3ClusteringEnd.
            return (ClusterablePin3Layer) featureLayers[layerId];
        }

        /// <summary>
        /// Gets the pin4 layer.
        /// </summary>
        /// <param name="layerId">The layer id.</param>
        /// <returns></returns>
        public override Pin4Layer GetPin4Layer(string layerId)
        {
            return (Pin4Layer) featureLayers[layerId];
        }

        /// <summary>
        /// Gets the clusterable pin4 layer.
        /// </summary>
        /// <param name="layerId">The layer id.</param>
        /// <returns></returns>
        public override ClusterablePin4Layer GetClusterablePin4Layer(string layerId)
        {
            // Used by OnClusterablePin4ClusteringEnd.
            return (ClusterablePin4Layer) featureLayers[layerId];
        }

        /// <summary>
        /// Removes the specified layer id.
        /// </summary>
        /// <param name="layerId">The layer id.</param>
        public override void Remove(string layerId)
        {
            // The layer is read here but removed from featureLayers only after the switch has
            // finished its work.
            IFeatureLayer featureLayer = featureLayers[layerId];

            // Each case casts to the concrete layer type, empties that layer's own collection,
            // then makes a host call with the id; the cases differ only in which collection they
            // clear and which DecryptString arguments they pass.
            switch (featureLayer.FeatureLayerType)
            {
                // The five shape cases, polyline, polygon, heatmap, circle and rectangle, each
                // empty Collection and make the same host call with the same DecryptString
                // arguments, passing the layerId argument.
                case EFeatureLayerType.Polyline:
                {
                    var layer = (PolylineLayer) featureLayer;
                    layer.Collection.RemoveAll();
                    // The local collection is emptied before this call, so if the call throws, the
                    // layer stays in featureLayers with its collection already empty.
                    Host.InvokeMember(StringDecryptor.DecryptString("", 60845), new object[] { layerId });
                }
                    break;
                case EFeatureLayerType.Polygon:
                {
                    var layer = (PolygonLayer) featureLayer;
                    layer.Collection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 60845), new object[] { layerId });
                }
                    break;
                case EFeatureLayerType.Heatmap:
                {
                    var layer = (HeatmapLayer) featureLayer;
                    layer.Collection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 60845), new object[] { layerId });
                }
                    break;
                case EFeatureLayerType.Circle:
                {
                    var layer = (CircleLayer) featureLayer;
                    layer.Collection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 60845), new object[] { layerId });
                }
                    break;
                case EFeatureLayerType.Rectangle:
                {
                    var layer = (RectangleLayer) featureLayer;
                    layer.Collection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 60845), new object[] { layerId });
                }
                    break;
                // Non-clusterable marker cases empty MarkerCollection and share a DecryptString
                // call different from the shape cases; they pass the layer's Id, which matches
                // layerId when the layer was added through AddLayer, since that keys it by Id.
                case EFeatureLayerType.CharPin:
                {
                    var layer = (CharPinLayer) featureLayer;
                    layer.MarkerCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { featureLayer.Id });
                }
                    break;
                // Clusterable marker cases share a third DecryptString call; this code empties
                // only MarkerCollection and makes no call on the layer's ClusterCollection.
                case EFeatureLayerType.ClusterableCharPin:
                {
                    var layer = (ClusterableCharPinLayer) featureLayer;
                    layer.MarkerCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { featureLayer.Id });
                }
                    break;
                case EFeatureLayerType.DotPin:
                {
                    var layer = (DotPinLayer) featureLayer;
                    layer.MarkerCollection.RemoveAll();
                    // layer is featureLayer cast to DotPinLayer, so layer.Id reads the same Id
                    // that the CharPin case reads through featureLayer.Id.
                    Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layer.Id });
                }
                    break;
                case EFeatureLayerType.ClusterableDotPin:
                {
                    var layer = (ClusterableDotPinLayer) featureLayer;
                    layer.MarkerCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layer.Id });
                }
                    break;
                case EFeatureLayerType.IconPin:
                {
                    var layer = (IconPinLayer) featureLayer;
                    layer.MarkerCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layer.Id });
                }
                    break;
                case EFeatureLayerType.ClusterableIconPin:
                {
                    var layer = (ClusterableIconPinLayer) featureLayer;
                    layer.MarkerCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layer.Id });
                }
                    break;
                case EFeatureLayerType.TextPin:
                {
                    var layer = (TextPinLayer) featureLayer;
                    layer.MarkerCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layer.Id });
                }
                    break;
                case EFeatureLayerType.ClusterableTextPin:
                {
                    var layer = (ClusterableTextPinLayer) featureLayer;
                    layer.MarkerCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layer.Id });
                }
                    break;
                // Pin1 through Pin4 follow the same plain and clusterable pairing as the marker
                // types above, each plain type with the plain host call and each clusterable type
                // with the clusterable one.
                case EFeatureLayerType.Pin1:
                {
                    var layer = (Pin1Layer) featureLayer;
                    layer.MarkerCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layer.Id });
                }
                    break;
                case EFeatureLayerType.ClusterablePin1:
                {
                    var layer = (ClusterablePin1Layer) featureLayer;
                    layer.MarkerCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layer.Id });
                }
                    break;
                case EFeatureLayerType.Pin2:
                {
                    var layer = (Pin2Layer) featureLayer;
                    layer.MarkerCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layer.Id });
                }
                    break;
                case EFeatureLayerType.ClusterablePin2:
                {
                    var layer = (ClusterablePin2Layer) featureLayer;
                    layer.MarkerCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layer.Id });
                }
                    break;
                case EFeatureLayerType.Pin3:
                {
                    var layer = (Pin3Layer) featureLayer;
                    layer.MarkerCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layer.Id });
                }
                    break;
                case EFeatureLayerType.ClusterablePin3:
                {
                    var layer = (ClusterablePin3Layer) featureLayer;
                    layer.MarkerCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layer.Id });
                }
                    break;
                case EFeatureLayerType.Pin4:
                {
                    var layer = (Pin4Layer) featureLayer;
                    layer.MarkerCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layer.Id });
                }
                    break;
                case EFeatureLayerType.ClusterablePin4:
                {
                    var layer = (ClusterablePin4Layer) featureLayer;
                    layer.MarkerCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layer.Id });
                }
                    break;
                // Icon layers keep their items in IconCollection but use the same host calls as
                // the plain and clusterable marker cases.
                case EFeatureLayerType.Icon:
                {
                    var layer = (IconLayer) featureLayer;
                    layer.IconCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 63578), new object[] { layer.Id });
                }
                    break;
                case EFeatureLayerType.ClusterableIcon:
                {
                    var layer = (ClusterableIconLayer) featureLayer;
                    layer.IconCollection.RemoveAll();
                    Host.InvokeMember(StringDecryptor.DecryptString("", 60749), new object[] { layer.Id });
                }
                    break;
                // Any other FeatureLayerType throws FeatureLayerNotSupportedException before
                // featureLayers.Remove, so that layer stays registered, its collection is
                // untouched and no host call is made.
                default:
                    throw new FeatureLayerNotSupportedException();
            }

            // Reached only after a supported case has finished both its collection clear and its
            // host call.
            featureLayers.Remove(layerId);
        }

        /// <summary>
        /// Removes all.
        /// </summary>
        public override void RemoveAll()
        {
            // Keys are copied with ToList because Remove deletes entries from featureLayers while
            // the loop is still running; enumerating Keys directly would change the collection
            // under the enumerator.
            foreach (string fid in featureLayers.Keys.ToList())
            {
                // An exception from Remove, such as an unsupported layer type, ends the loop, so
                // later layers stay registered and the Clear below is not reached.
                Remove(fid);
            }
            // Runs only when every Remove has returned, and by then the loop has already deleted
            // each entry it visited.
            featureLayers.Clear();
        }

        #endregion
    }
}
