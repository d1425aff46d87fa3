/*
 * Turns screen and map coordinates from the map into one mouse-over or double-click event, picked
 * by feature layer type, and looks up layers by id in a dictionary created empty by the
 * constructor. OnMarkerMouseOver and OnMarkerMouseDoubleClick share the same steps: build a LatLng and a
 * truncated Point, then switch on the layer type and raise the matching handler field with layerId,
 * markerIndex, point and latLng. Each call raises at most one event, and none when no case matches
 * or no subscriber is attached. The drag event keeps its own subscriber list in
 * clusterablePin4DragEndHandler, updated without locks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
using Calvobex.GoogleMap.GeoData;
using Newtonsoft.Json.Linq;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms {
    public sealed partial class FeatureLayerCollection : LayerCollection {
        /// <summary>
        /// Custom accessors make subscribing safe across threads without a lock: each loop reads
        /// the field, builds a new delegate, and publishes it only if the field still holds the
        /// value it started from.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> ClusterablePin4DragEnd {
            add {
                EventHandler<FeatureDragEventArgs> current = clusterablePin4DragEndHandler, previous;
                do {
                    previous = current;
                    // Delegates are immutable, so Combine builds a new chain; with no subscribers
                    // yet, previous is null and Combine returns value itself.
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    // CompareExchange returns the field's value before the swap; if another thread
                    // changed it meanwhile, that value differs from previous, the swap is skipped,
                    // and the loop retries with the newer chain.
                    current = Interlocked.CompareExchange(ref clusterablePin4DragEndHandler, combined, previous);
                } while ((object)current != (object)previous);
            }
            // Same retry loop as add, so a concurrent add or remove is never lost.
            remove {
                EventHandler<FeatureDragEventArgs> current = clusterablePin4DragEndHandler, previous;
                do {
                    previous = current;
                    // Remove drops the last matching occurrence; if value was never added it
                    // returns previous unchanged, and removing the only handler yields null.
                    EventHandler<FeatureDragEventArgs> reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin4DragEndHandler, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }
        /// <summary>
        /// The base receives the bridge; the dictionary starts empty, and its default comparer
        /// makes layer ids case-sensitive.
        /// </summary>
        internal FeatureLayerCollection(BridgeBase bridge) : base(bridge) {featureLayersByName = new Dictionary<string, IFeatureLayer>();}

        /// <summary>
        /// Read-only lookup that returns null for an unknown id instead of throwing, so callers
        /// must check the result; a null layerId still throws from ContainsKey.
        /// </summary>
        public override IFeatureLayer this[string layerId] {
            get {
                if (!featureLayersByName.ContainsKey(layerId)) return null;
                return featureLayersByName[layerId];
            }
        }
        /// <summary>
        /// This only raises the mouse event for the given layer type; nothing is stored. Every
        /// event gets its own args object holding the same layerId, markerIndex, point and latLng.
        /// </summary>
        internal override void OnMarkerMouseOver(EFeatureLayerType type, string layerId, int markerIndex, double X, double Y, double lat, double lng) {
            LatLng latLng = new LatLng(lat, lng);
            // The casts truncate toward zero, so X = 12.9 and Y = -3.7 become the point (12, -3).
            Point point = new Point((int)X, (int)Y);
            // Each case pairs a plain type with its clusterable variant; a type not listed here,
            // such as a new enum value, falls through and raises nothing.
            switch (type) {
                // The null-conditional Invoke reads the field once, so the call is skipped when
                // nobody has subscribed.
                case EFeatureLayerType.Icon: iconMouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;
                case EFeatureLayerType.ClusterableIcon:clusterableIconMouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;

                case EFeatureLayerType.CharPin: charPinMouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;
                case EFeatureLayerType.ClusterableCharPin:clusterableCharPinMouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;

                case EFeatureLayerType.DotPin: dotPinMouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;
                case EFeatureLayerType.ClusterableDotPin:clusterableDotPinMouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;

                case EFeatureLayerType.IconPin: iconPinMouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;
                case EFeatureLayerType.ClusterableIconPin:clusterableIconPinMouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;

                case EFeatureLayerType.TextPin: textPinMouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;
                case EFeatureLayerType.ClusterableTextPin:clusterableTextPinMouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;

                case EFeatureLayerType.Pin1: pin1MouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;
                case EFeatureLayerType.ClusterablePin1:clusterablePin1MouseOverDelegate?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;

                case EFeatureLayerType.Pin2: pin2MouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;
                case EFeatureLayerType.ClusterablePin2:clusterablePin2MouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;

                case EFeatureLayerType.Pin3: Pin3MouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;
                case EFeatureLayerType.ClusterablePin3:clusterablePin3MouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;

                case EFeatureLayerType.Pin4: pin4MouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;
                // The last case sends ClusterablePin4 mouse-overs to clusterablePin4MouseOverHandler;
                // dragging that layer goes through clusterablePin4DragEndHandler instead.
                case EFeatureLayerType.ClusterablePin4: clusterablePin4MouseOverHandler?.Invoke(this, new FeatureMouseEventArgs(layerId, markerIndex, point, latLng));
                    break;
            }
        }
        /// <summary>
        /// This mirrors OnMarkerMouseOver for double-clicks: the same coordinate
        /// conversion and type switch, but it raises double-click events with
        /// FeatureMouseDoubleClickEventArgs.
        /// </summary>
        internal override void OnMarkerMouseDoubleClick(EFeatureLayerType type, string layerId, int markerIndex, double X, double Y, double lat, double lng) {
            LatLng latLng = new LatLng(lat, lng);
            // Same truncation as the mouse-over layerId, so both events report identical pixel
            // positions for the same input.
            Point point = new Point((int)X, (int)Y);
            // Only one handler runs per call; an unmatched type raises no event and gives no
            // error.
            switch (type) {
                case EFeatureLayerType.Icon: iconMouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;
                case EFeatureLayerType.ClusterableIcon: clusterableIconMouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;

                case EFeatureLayerType.CharPin: charPinMouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;
                case EFeatureLayerType.ClusterableCharPin: clusterableCharPinMouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;

                case EFeatureLayerType.DotPin: dotPinMouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;
                case EFeatureLayerType.ClusterableDotPin: clusterableDotPinMouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;

                // This case uses OnIconPinMouseDoubleClickEvent rather than a numbered handler
                // field; renaming either side breaks the IconPin double-click.
                case EFeatureLayerType.IconPin: iconPinMouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;
                case EFeatureLayerType.ClusterableIconPin: clusterableIconPinMouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;

                case EFeatureLayerType.TextPin: textPinMouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;
                case EFeatureLayerType.ClusterableTextPin: clusterableTextPinMouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;

                case EFeatureLayerType.Pin1: pin1MouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;
                case EFeatureLayerType.ClusterablePin1: clusterablePin1MouseDoubleClickDelegate?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;

                case EFeatureLayerType.Pin2: pin2MouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;
                case EFeatureLayerType.ClusterablePin2: clusterablePin2MouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;

                case EFeatureLayerType.Pin3: pin3MouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;
                case EFeatureLayerType.ClusterablePin3: clusterablePin3MouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;

                case EFeatureLayerType.Pin4: pin4MouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;
                // The last case sends ClusterablePin4 double-clicks to
                // clusterablePin4MouseDoubleClickHandler; with no subscriber, the double-click is
                // silently dropped.
                case EFeatureLayerType.ClusterablePin4: clusterablePin4MouseDoubleClickHandler?.Invoke(this, new FeatureMouseDoubleClickEventArgs(layerId, markerIndex, point, latLng));
                    break;
            }
        }
    }
}
