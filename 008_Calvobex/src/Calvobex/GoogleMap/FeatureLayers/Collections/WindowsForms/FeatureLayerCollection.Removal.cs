/*
 * Removes feature layers from the collection, either one by id or all at once. Remove looks the
 * layer up in featureLayersByName and switches on its FeatureLayerType to cast it to the concrete
 * layer class. It then empties that layer's features, raises the matching removed callback for
 * that type, and only after that deletes the dictionary entry. RemoveAll runs Remove over a copied
 * list of the keys and finally clears the dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using Calvobex.GoogleMap.Exceptions;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers;
using Calvobex.GoogleMap.Features.Collections;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    /// <summary>
    ///     レイヤー管理コレクション（WindowsForms専用版）
    /// </summary>
    /// <remarks>
    ///     このクラスは、WPF に依存する機能を排除した専用実装版です。
    /// </remarks>
    public sealed partial class FeatureLayerCollection : LayerCollection
    {

        /// <summary>
        ///     指定したレイヤーIDのレイヤーを削除します。
        /// </summary>
        /// <param name="layerId">レイヤーID</param>
        public override void Remove(string layerId)
        {
            // The indexer is used directly, with no check that the id exists before the layer's
            // type is read.
            var layer = featureLayersByName[layerId];
            // FeatureLayerType decides which class each case casts to. If it does not match the
            // object's real type, the cast throws InvalidCastException before anything is cleared.
            switch (layer.FeatureLayerType)
            {
                // Shape layers (polyline, polygon, heatmap, circle, rectangle) hold their features
                // in Collection and pass the caller's layerId to their removed callback.
                case EFeatureLayerType.Polyline:
                    var polyline = ((PolylineLayer) layer).Collection;
                    polyline.RemoveAll();
                    // The layer is emptied before this callback runs, and it is still present in
                    // featureLayersByName while the callback runs.
                    OnPolylineLayerRemoved(layerId);
                    break;
                case EFeatureLayerType.Polygon:
                    ((PolygonLayer) layer).Collection.RemoveAll();
                    OnPolygonLayerRemoved(layerId);
                    break;
                case EFeatureLayerType.Heatmap:
                    ((HeatmapLayer) layer).Collection.RemoveAll();
                    OnHeatmapLayerRemoved(layerId);
                    break;
                case EFeatureLayerType.Circle:
                    ((CircleLayer) layer).Collection.RemoveAll();
                    OnCircleLayerRemoved(layerId);
                    break;
                case EFeatureLayerType.Rectangle:
                    ((RectangleLayer) layer).Collection.RemoveAll();
                    OnRectangleLayerRemoved(layerId);
                    break;
                // Pin layers hold their features in MarkerCollection and pass the layer's own Id
                // property to the callback, not the lookup key.
                case EFeatureLayerType.CharPin:
                    var char_pin = (CharPinLayer) layer;
                    char_pin.MarkerCollection.RemoveAll();
                    OnCharPinLayerRemoved(char_pin.Id);
                    break;
                // Each clusterable variant gets its own case and its own callback, separate from
                // the plain pin of the same kind.
                case EFeatureLayerType.ClusterableCharPin:
                    var clusterable_char_pin = (ClusterableCharPinLayer) layer;
                    clusterable_char_pin.MarkerCollection.RemoveAll();
                    OnClusterableCharPinLayerRemoved(clusterable_char_pin.Id);
                    break;
                case EFeatureLayerType.DotPin:
                    var dot_pin = (DotPinLayer) layer;
                    dot_pin.MarkerCollection.RemoveAll();
                    OnDotPinLayerRemoved(dot_pin.Id);
                    break;
                case EFeatureLayerType.ClusterableDotPin:
                    var clusterable_dot_pin = (ClusterableDotPinLayer) layer;
                    clusterable_dot_pin.MarkerCollection.RemoveAll();
                    OnClusterableDotPinLayerRemoved(clusterable_dot_pin.Id);
                    break;
                case EFeatureLayerType.IconPin:
                    var icon_pin = (IconPinLayer) layer;
                    icon_pin.MarkerCollection.RemoveAll();
                    OnIconPinLayerRemoved(icon_pin.Id);
                    break;
                case EFeatureLayerType.ClusterableIconPin:
                    var clusterable_icon_pin = (ClusterableIconPinLayer) layer;
                    clusterable_icon_pin.MarkerCollection.RemoveAll();
                    OnClusterableIconPinLayerRemoved(clusterable_icon_pin.Id);
                    break;
                case EFeatureLayerType.TextPin:
                    var text_pin = (TextPinLayer) layer;
                    text_pin.MarkerCollection.RemoveAll();
                    OnTextPinLayerRemoved(text_pin.Id);
                    break;
                case EFeatureLayerType.ClusterableTextPin:
                    var clusterable_text_pin = (ClusterableTextPinLayer) layer;
                    clusterable_text_pin.MarkerCollection.RemoveAll();
                    OnClusterableTextPinLayerRemoved(clusterable_text_pin.Id);
                    break;
                case EFeatureLayerType.Pin1:
                    var pin1 = (Pin1Layer) layer;
                    pin1.MarkerCollection.RemoveAll();
                    OnPin1LayerRemoved(pin1.Id);
                    break;
                case EFeatureLayerType.ClusterablePin1:
                    var clusterable_pin1 = (ClusterablePin1Layer) layer;
                    clusterable_pin1.MarkerCollection.RemoveAll();
                    OnClusterablePin1LayerRemoved(clusterable_pin1.Id);
                    break;
                case EFeatureLayerType.Pin2:
                    var pin2 = (Pin2Layer) layer;
                    pin2.MarkerCollection.RemoveAll();
                    OnPin2LayerRemoved(pin2.Id);
                    break;
                case EFeatureLayerType.ClusterablePin2:
                    var clusterable_pin2 = (ClusterablePin2Layer) layer;
                    clusterable_pin2.MarkerCollection.RemoveAll();
                    OnClusterablePin2LayerRemoved(clusterable_pin2.Id);
                    break;
                case EFeatureLayerType.Pin3:
                    var pin3 = (Pin3Layer) layer;
                    pin3.MarkerCollection.RemoveAll();
                    OnPin3LayerRemoved(pin3.Id);
                    break;
                case EFeatureLayerType.ClusterablePin3:
                    var clusterable_pin3 = (ClusterablePin3Layer) layer;
                    clusterable_pin3.MarkerCollection.RemoveAll();
                    OnClusterablePin3LayerRemoved(clusterable_pin3.Id);
                    break;
                case EFeatureLayerType.Pin4:
                    var pin4 = (Pin4Layer) layer;
                    pin4.MarkerCollection.RemoveAll();
                    OnPin4LayerRemoved(pin4.Id);
                    break;
                case EFeatureLayerType.ClusterablePin4:
                    var clusterable_pin4 = (ClusterablePin4Layer) layer;
                    clusterable_pin4.MarkerCollection.RemoveAll();
                    OnClusterablePin4LayerRemoved(clusterable_pin4.Id);
                    break;
                // Icon layers keep their features in IconCollection instead of MarkerCollection,
                // but otherwise follow the same clear-then-notify order.
                case EFeatureLayerType.Icon:
                    var icon = (IconLayer) layer;
                    icon.IconCollection.RemoveAll();
                    OnIconLayerRemoved(icon.Id);
                    break;
                case EFeatureLayerType.ClusterableIcon:
                    var clusterable_icon = (ClusterableIconLayer) layer;
                    clusterable_icon.IconCollection.RemoveAll();
                    OnClusterableIconLayerRemoved(clusterable_icon.Id);
                    break;
                default:
                    // A type with no case throws here, before the entry is removed, so the layer
                    // stays registered with its features untouched.
                    throw new FeatureLayerNotSupportedException();
            }

            // Unregistering is the last step. If a cast, a RemoveAll or a callback throws earlier,
            // the entry remains in featureLayersByName.
            featureLayersByName.Remove(layerId);
        }

        /// <summary>
        ///     全てのレイヤーを削除します。
        /// </summary>
        public override void RemoveAll()
        {
            // 反復処理エラー回避
            foreach (var key in featureLayersByName.Keys.ToList())
            {
                // Each call deletes its own key from the dictionary. If one call throws, the loop
                // stops: layers already handled are gone and the rest stay registered.
                Remove(key);
            }
            // This is reached only when every Remove call succeeded.
            featureLayersByName.Clear();
        }
    }
}
