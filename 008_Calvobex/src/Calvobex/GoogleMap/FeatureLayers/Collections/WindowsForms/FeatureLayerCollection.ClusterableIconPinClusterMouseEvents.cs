/*
 * Exposes five events for clustered icon pins: a click, mouse-over and mouse-leave on a whole
 * cluster, and a mouse-over and mouse-leave on a single pin. Each event keeps its subscribers in
 * its own delegate field. Its add and remove accessors replace that field with an atomic
 * compare-and-swap retry loop instead of taking a lock, so handlers can be attached and detached
 * from several threads at once without losing an update. The accessors only change subscriber
 * lists and never invoke a handler.
 */
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;

using System;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection {
        /// <summary>
        /// ClusterableIconPin Events
        /// </summary>
        public event EventHandler<FeatureClusterMouseClickEventArgs> ClusterableIconPinClusterMouseClick {
            add {
                // Snapshot of the current subscribers; the loop keeps refreshing it until no other
                // thread has changed the field between the read and the swap.
                EventHandler<FeatureClusterMouseClickEventArgs> handler = this.clusterableIconPinClusterMouseClickHandler;
                EventHandler<FeatureClusterMouseClickEventArgs> previous;
                do {
                    previous = handler;
                    // CompareExchange stores the combined delegate only if the field still equals
                    // previous, and it returns what the field held. For example, this thread reads A
                    // and builds A+B, but another thread has meanwhile stored A+C. The exchange
                    // returns A+C, writes nothing, and the next pass builds A+C+B. Adding the same
                    // handler twice subscribes it twice, and adding null leaves the list
                    // unchanged.
                    handler = System.Threading.Interlocked.CompareExchange(ref this.clusterableIconPinClusterMouseClickHandler, (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Combine(previous, value), previous);
                } while (!object.ReferenceEquals(handler, previous));
            }
            remove {
                EventHandler<FeatureClusterMouseClickEventArgs> handler = this.clusterableIconPinClusterMouseClickHandler;
                EventHandler<FeatureClusterMouseClickEventArgs> previous;
                do {
                    previous = handler;
                    // Delegate.Remove drops the last occurrence of value, so a twice-added handler
                    // needs two removals. If value is null or not subscribed, the result equals
                    // previous and the field is rewritten unchanged. Removing the only handler leaves
                    // the field null.
                    handler = System.Threading.Interlocked.CompareExchange(ref this.clusterableIconPinClusterMouseClickHandler, (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Remove(previous, value), previous);
                } while (!object.ReferenceEquals(handler, previous));
            }
        }
        /// <summary>
        /// Uses the same swap loop on clusterableIconPinClusterMouseOverHandler. Its argument type is shared with
        /// the cluster mouse-leave event but not with the click event.
        /// </summary>
        public event EventHandler<FeatureClusterMouseEventArgs> ClusterableIconPinClusterMouseOver {
            add {
                EventHandler<FeatureClusterMouseEventArgs> handler = this.clusterableIconPinClusterMouseOverHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do {
                    previous = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref this.clusterableIconPinClusterMouseOverHandler, (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Combine(previous, value), previous);
                } while (!object.ReferenceEquals(handler, previous));
            }
            remove {
                EventHandler<FeatureClusterMouseEventArgs> handler = this.clusterableIconPinClusterMouseOverHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do {
                    previous = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref this.clusterableIconPinClusterMouseOverHandler, (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Remove(previous, value), previous);
                } while (!object.ReferenceEquals(handler, previous));
            }
        }
        /// <summary>
        /// Uses the same swap loop on clusterableIconPinClusterMouseLeaveHandler, with the cluster mouse argument
        /// type.
        /// </summary>
        public event EventHandler<FeatureClusterMouseEventArgs> ClusterableIconPinClusterMouseLeave {
            add {
                EventHandler<FeatureClusterMouseEventArgs> handler = this.clusterableIconPinClusterMouseLeaveHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do {
                    previous = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref this.clusterableIconPinClusterMouseLeaveHandler, (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Combine(previous, value), previous);
                } while (!object.ReferenceEquals(handler, previous));
            }
            remove {
                EventHandler<FeatureClusterMouseEventArgs> handler = this.clusterableIconPinClusterMouseLeaveHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do {
                    previous = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref this.clusterableIconPinClusterMouseLeaveHandler, (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Remove(previous, value), previous);
                } while (!object.ReferenceEquals(handler, previous));
            }
        }
        /// <summary>
        /// This is the per-pin mouse-over event, using FeatureMouseEventArgs instead of a cluster
        /// argument type. Its subscribers live in clusterableIconPinMouseOverHandler.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> ClusterableIconPinMouseOver {
            add {
                EventHandler<FeatureMouseEventArgs> handler = this.clusterableIconPinMouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do {
                    previous = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref this.clusterableIconPinMouseOverHandler, (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value), previous);
                } while (!object.ReferenceEquals(handler, previous));
            }
            remove {
                EventHandler<FeatureMouseEventArgs> handler = this.clusterableIconPinMouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do {
                    previous = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref this.clusterableIconPinMouseOverHandler, (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value), previous);
                } while (!object.ReferenceEquals(handler, previous));
            }
        }
        /// <summary>
        /// This is the per-pin mouse-leave event, kept in clusterableIconPinMouseLeaveHandler. It must stay a
        /// separate field from the mouse-over one so the two subscriber lists never mix.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> ClusterableIconPinMouseLeave {
            add {
                EventHandler<FeatureMouseEventArgs> handler = this.clusterableIconPinMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do {
                    previous = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref this.clusterableIconPinMouseLeaveHandler, (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value), previous);
                } while (!object.ReferenceEquals(handler, previous));
            }
            remove {
                EventHandler<FeatureMouseEventArgs> handler = this.clusterableIconPinMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do {
                    previous = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref this.clusterableIconPinMouseLeaveHandler, (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value), previous);
                } while (!object.ReferenceEquals(handler, previous));
            }
        }
    }
}
