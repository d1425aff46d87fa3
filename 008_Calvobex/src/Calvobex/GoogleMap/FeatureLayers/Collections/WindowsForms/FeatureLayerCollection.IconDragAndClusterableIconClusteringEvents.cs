/*
 * Keeps five multicast handler fields, one per map-icon event, and lets subscribers add or remove
 * handlers without a lock. Each accessor reads the current delegate, builds a combined or reduced
 * delegate from that snapshot, and stores it with Interlocked.CompareExchange only if the field
 * still holds the snapshot. If the field has changed, it retries with the value another thread
 * stored. Because delegates are immutable, readers see either the old or the new whole list, never
 * a partial one. All five events repeat this pattern and differ only in field and argument type.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        #region IconDrag
        /// <summary>
        /// Drag subscribers are stored in iconDragHandler, while IconDragEnd uses
        /// iconDragEndHandler, so the two lists never share subscribers.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> IconDrag {
            add {
                EventHandler<FeatureDragEventArgs> handler;
                // The field is read once before the loop; later passes reuse the value
                // CompareExchange returned instead of reading the field again.
                EventHandler<FeatureDragEventArgs> compared = iconDragHandler;
                do {
                    handler = compared;
                    // Combine with a null current list returns value itself, and with a null value
                    // returns the current list, so neither the first subscriber nor a null
                    // argument needs a special case.
                    var withValue = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(handler, value);
                    // CompareExchange returns what the field held before the call. Example: two
                    // threads both read null and add A and B. The first stores A and gets null
                    // back, which matches its snapshot, so it stops. The second gets A back, which
                    // differs from its null snapshot, so it loops, combines A with B and stores
                    // A+B.
                    compared = Interlocked.CompareExchange(ref iconDragHandler, withValue, handler);
                }
                while ((object)compared != (object)handler);
            }
            remove {
                EventHandler<FeatureDragEventArgs> handler;
                EventHandler<FeatureDragEventArgs> compared = iconDragHandler;
                do {
                    handler = compared;
                    // Remove drops the last occurrence of value's invocation list. If value is
                    // absent, the current list comes back unchanged; removing the only handler
                    // yields null.
                    var withoutValue = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(handler, value);
                    // If another thread changed the field since the snapshot, the removal is
                    // redone on the newer list, so that thread's change is not lost.
                    compared = Interlocked.CompareExchange(ref iconDragHandler, withoutValue, handler);
                }
                while ((object)compared != (object)handler);
            }
        }
        #endregion

        #region IconDragEnd
        public event EventHandler<FeatureDragEventArgs> IconDragEnd {
            add {
                EventHandler<FeatureDragEventArgs> handler;
                EventHandler<FeatureDragEventArgs> compared = iconDragEndHandler;
                do {
                    handler = compared;
                    var withValue = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(handler, value);
                    compared = Interlocked.CompareExchange(ref iconDragEndHandler, withValue, handler);
                }
                while ((object)compared != (object)handler);
            }
            remove {
                EventHandler<FeatureDragEventArgs> handler;
                EventHandler<FeatureDragEventArgs> compared = iconDragEndHandler;
                do {
                    handler = compared;
                    var withoutValue = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(handler, value);
                    compared = Interlocked.CompareExchange(ref iconDragEndHandler, withoutValue, handler);
                }
                while ((object)compared != (object)handler);
            }
        }
        #endregion

        #region FeatureClusterable
        /// <summary>
        /// Uses the same lock-free pattern on clusteringBeginHandler, with
        /// FeatureClusteringEventArgs as the argument type.
        /// </summary>
        public event EventHandler<FeatureClusteringEventArgs> ClusterableIconClusteringBegin {
            add {
                EventHandler<FeatureClusteringEventArgs> handler;
                EventHandler<FeatureClusteringEventArgs> compared = clusteringBeginHandler;
                do {
                    handler = compared;
                    var withValue = (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine(handler, value);
                    compared = Interlocked.CompareExchange(ref clusteringBeginHandler, withValue, handler);
                }
                while ((object)compared != (object)handler);
            }
            remove {
                EventHandler<FeatureClusteringEventArgs> handler;
                EventHandler<FeatureClusteringEventArgs> compared = clusteringBeginHandler;
                do {
                    handler = compared;
                    var withoutValue = (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove(handler, value);
                    compared = Interlocked.CompareExchange(ref clusteringBeginHandler, withoutValue, handler);
                }
                while ((object)compared != (object)handler);
            }
        }

        /// <summary>
        /// Shares FeatureClusteringEventArgs with the begin event but keeps its own field,
        /// clusteringEndHandler.
        /// </summary>
        public event EventHandler<FeatureClusteringEventArgs> ClusterableIconClusteringEnd {
            add {
                EventHandler<FeatureClusteringEventArgs> handler;
                EventHandler<FeatureClusteringEventArgs> compared = clusteringEndHandler;
                do {
                    handler = compared;
                    var withValue = (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine(handler, value);
                    compared = Interlocked.CompareExchange(ref clusteringEndHandler, withValue, handler);
                }
                while ((object)compared != (object)handler);
            }
            remove {
                EventHandler<FeatureClusteringEventArgs> handler;
                EventHandler<FeatureClusteringEventArgs> compared = clusteringEndHandler;
                do {
                    handler = compared;
                    var withoutValue = (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove(handler, value);
                    compared = Interlocked.CompareExchange(ref clusteringEndHandler, withoutValue, handler);
                }
                while ((object)compared != (object)handler);
            }
        }

        /// <summary>
        /// Click subscribers go in clusterMouseClickHandler; a handler added twice is called twice
        /// and needs two removals.
        /// </summary>
        public event EventHandler<FeatureClusterMouseClickEventArgs> ClusterableIconClusterMouseClick {
            add {
                EventHandler<FeatureClusterMouseClickEventArgs> handler;
                EventHandler<FeatureClusterMouseClickEventArgs> compared = clusterMouseClickHandler;
                do {
                    handler = compared;
                    var withValue = (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Combine(handler, value);
                    compared = Interlocked.CompareExchange(ref clusterMouseClickHandler, withValue, handler);
                }
                while ((object)compared != (object)handler);
            }
            remove {
                EventHandler<FeatureClusterMouseClickEventArgs> handler;
                EventHandler<FeatureClusterMouseClickEventArgs> compared = clusterMouseClickHandler;
                do {
                    handler = compared;
                    // A reference comparison in the loop condition is enough because every Combine
                    // or Remove that changes the list returns a new delegate object.
                    var withoutValue = (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Remove(handler, value);
                    compared = Interlocked.CompareExchange(ref clusterMouseClickHandler, withoutValue, handler);
                }
                while ((object)compared != (object)handler);
            }
        }
        #endregion
    }
}
