/*
 * Exposes five events on the collection: one for the end of a Pin1 drag, two for the start and end
 * of ClusterablePin1 clustering, and two for clicks and hovers on a cluster. Each event keeps its
 * handlers in its own delegate field of this partial class. Its add and remove accessors replace
 * that field without a lock, using compare-and-swap retry loops. Several threads can therefore
 * subscribe and unsubscribe at once without losing a handler.
 */
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using System;
using System.Threading;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms {
    public sealed partial class FeatureLayerCollection : LayerCollection{
        /// <summary>
        /// Delegates are immutable, so each change builds a new invocation list and publishes it
        /// only if no other thread changed the field in between.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> Pin1DragEnd {
            add {
                // This is a snapshot of the current list, and each retry refreshes it from the
                // CompareExchange result.
                EventHandler<FeatureDragEventArgs> current = pin1DragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do {
                    previous = current;
                    // Appends value to the end of the list. If value is null the result is
                    // previous itself, and if previous is null the result is value.
                    var combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    // CompareExchange stores combined only while the field still holds previous,
                    // and returns what the field held. The loop compares references rather than
                    // delegate equality, so it ends exactly when the swap took place. For example,
                    // two threads adding A and B both read null. A's swap succeeds, B's returns A,
                    // so B retries with A and stores A then B.
                    current = Interlocked.CompareExchange(ref pin1DragEndHandler, combined, previous);
                } while ((object)current != (object)previous);
            }
            // Mirrors add with the same snapshot, build and swap loop.
            remove {
                EventHandler<FeatureDragEventArgs> current = pin1DragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do {
                    previous = current;
                    // Drops the last occurrence of value. If value is absent, the list comes back
                    // unchanged and the swap just rewrites it. Removing the only handler yields
                    // null.
                    var reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref pin1DragEndHandler, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Uses the same lock-free accessors as Pin1DragEnd, over the clustering-begin field. The
        /// three events below repeat this pattern over their own fields.
        /// </summary>
        public event EventHandler<FeatureClusteringEventArgs> ClusterablePin1ClusteringBegin {
            add {
                EventHandler<FeatureClusteringEventArgs> current = clusterablePin1ClusteringBegin;
                EventHandler<FeatureClusteringEventArgs> previous;
                do {
                    previous = current;
                    var combined = (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin1ClusteringBegin, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                EventHandler<FeatureClusteringEventArgs> current = clusterablePin1ClusteringBegin;
                EventHandler<FeatureClusteringEventArgs> previous;
                do {
                    previous = current;
                    var reduced = (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin1ClusteringBegin, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Paired with ClusteringBegin but kept in a separate field, so a handler added to one
        /// event is never invoked through the other.
        /// </summary>
        public event EventHandler<FeatureClusteringEventArgs> ClusterablePin1ClusteringEnd {
            add {
                EventHandler<FeatureClusteringEventArgs> current = clusterablePin1ClusteringEnd;
                EventHandler<FeatureClusteringEventArgs> previous;
                do {
                    previous = current;
                    var combined = (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin1ClusteringEnd, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                EventHandler<FeatureClusteringEventArgs> current = clusterablePin1ClusteringEnd;
                EventHandler<FeatureClusteringEventArgs> previous;
                do {
                    previous = current;
                    var reduced = (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin1ClusteringEnd, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Click handlers receive FeatureClusterMouseClickEventArgs, unlike the hover event below,
        /// which uses FeatureClusterMouseEventArgs.
        /// </summary>
        public event EventHandler<FeatureClusterMouseClickEventArgs> ClusterablePin1ClusterMouseClick {
            add {
                EventHandler<FeatureClusterMouseClickEventArgs> current = clusterablePin1ClusterMouseClick;
                EventHandler<FeatureClusterMouseClickEventArgs> previous;
                do {
                    previous = current;
                    var combined = (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin1ClusterMouseClick, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                EventHandler<FeatureClusterMouseClickEventArgs> current = clusterablePin1ClusterMouseClick;
                EventHandler<FeatureClusterMouseClickEventArgs> previous;
                do {
                    previous = current;
                    var reduced = (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin1ClusterMouseClick, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// A retry here happens only when another thread changed this same field between the read
        /// and the swap.
        /// </summary>
        public event EventHandler<FeatureClusterMouseEventArgs> ClusterablePin1ClusterMouseOver {
            add {
                EventHandler<FeatureClusterMouseEventArgs> current = clusterablePin1ClusterMouseOver;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do {
                    previous = current;
                    var combined = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin1ClusterMouseOver, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                EventHandler<FeatureClusterMouseEventArgs> current = clusterablePin1ClusterMouseOver;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do {
                    previous = current;
                    var reduced = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin1ClusterMouseOver, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }
    }
}
